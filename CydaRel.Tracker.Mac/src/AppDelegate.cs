using System;
using AppKit;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Mac.Forms;
using CydaRel.Tracker.Mac.Forms.Common;
using CydaRel.Tracker.Mac.Forms.ViewComponent.Views;
using CydaRel.Tracker.Mac.MaintenanceComponent;
using CydaRel.Tracker.MacOS.Common;
using Foundation;
using Unity;
using Xamarin.Forms.Platform.MacOS;

namespace CydaRel.Tracker.Mac
{
    /// <summary>
    /// The application's delegate. At launch it starts Xamarin.Forms, registers the app's classes in
    /// the container, loads the Forms application and makes the tracker window (011's
    /// TrackerInteractiveControl, resolved from the container) its main page.
    /// </summary>
    [Register("AppDelegate")]
    public class AppDelegate : FormsApplicationDelegate
    {
        private readonly NSWindow _mainWindow;
        private ILoggingManager _loggingManager;
        private ITrackerInteractiveControl _trackerInteractiveControl;

        public AppDelegate()
        {
            _mainWindow = new NSWindow { Title = "CydaRel" };
        }

        public override NSWindow MainWindow => _mainWindow;

        public override void DidFinishLaunching(NSNotification notification)
        {
            Xamarin.Forms.Forms.Init();
            RegisterComponents();

            var unityContainer = ApplicationUnityConfig.UnityContainer;
            _loggingManager = unityContainer.Resolve<ILoggingManager>();
            _loggingManager.Info("CydaRel Mac starting..");

            var inMemoryDb = unityContainer.Resolve<IInMemoryDb>();
            inMemoryDb.DeviceContextAppEntity ??= new DeviceContextAppEntity();
            inMemoryDb.DeviceContextAppEntity.TrackerVersion = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString")?.ToString();

            // Its constructor hooks sign-in: the clock, the configuration and the timed sync follow a login.
            unityContainer.Resolve<IServerService>();

            LoadApplication(new App());
            _trackerInteractiveControl = unityContainer.Resolve<ITrackerInteractiveControl>();
            _trackerInteractiveControl.Initialize();
            _loggingManager.Info("TrackerInteractiveControl and its pages are built");
            Console.WriteLine($"CydaRel Mac started; its log is {unityContainer.Resolve<IConfigManager>().LogFileFullPath}");

            base.DidFinishLaunching(notification);
        }

        public override void WillTerminate(NSNotification notification)
        {
            _loggingManager?.Info("CydaRel Mac terminating..");
            (_trackerInteractiveControl as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Registers the core's server components, the Mac classes, the converters the views look up
        /// by name and the view models and views, each once.
        /// </summary>
        public static void RegisterComponents()
        {
            var container = ApplicationUnityConfig.UnityContainer;
            ApplicationUnityConfig.RegisterServerComponents();

            container.RegisterSingleton<IIoWrapper, IoWrapper>();
            container.RegisterSingleton<ILoggingManager, MacLoggingManager>();
            container.RegisterSingleton<IApiLogger, ApiLogger>();
            container.RegisterSingleton<INativeEnvironmentWrapper, MacNativeEnvironmentWrapper>();
            container.RegisterSingleton<IBrowserService, BrowserService>();
            container.RegisterSingleton<IInactivityInputProvider, InactivityInputProvider>();

            ApplicationUnityConfig.RegisterViewComponents();
            container.RegisterSingleton<ITrackerInteractiveControl, TrackerInteractiveControl>();
        }
    }
}
