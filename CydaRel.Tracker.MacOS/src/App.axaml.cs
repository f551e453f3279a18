using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CydaRel.Tracker.Avalonia.ViewComponent.Views;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Mac.Forms.Common;
using CydaRel.Tracker.MacOS.Common;
using CydaRel.Tracker.MacOS.MaintenanceComponent;
using CydaRel.Tracker.MacOS.ViewComponent;
using Foundation;
using Unity;

namespace CydaRel.Tracker.MacOS;

/// <summary>
/// The Avalonia application. Once Avalonia is up it registers the core's and this host's classes, the view models and
/// the main window in the container, then shows the tracker window (002's TrackerInteractiveControl) as the main window.
/// </summary>
public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = StartTracker();
            new TrayIconManager().GenerateTrayIcon();
            // The host's own services: one running copy, the version in the log, the permission watch.
            var unityContainer = ApplicationUnityConfig.UnityContainer;
            unityContainer.Resolve<ISingleApplicationMutexService>().Initialize();
            unityContainer.Resolve<ISystemInfoService>().LogFileVersion();
            unityContainer.Resolve<IOsPermissionsService>().Start();
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Registers the components, hooks the core's sign-in and returns the tracker window (one instance in the
    /// container), initialized and ready to show.
    /// </summary>
    public static Window StartTracker()
    {
        RegisterComponents();

        var unityContainer = ApplicationUnityConfig.UnityContainer;
        var loggingManager = unityContainer.Resolve<ILoggingManager>();
        loggingManager.Initialize(unityContainer.Resolve<IConfigManager>());
        // Its constructor hooks sign-in: the clock, the configuration and the timed sync follow a login.
        unityContainer.Resolve<IServerService>();

        var trackerInteractiveControl = unityContainer.Resolve<ITrackerInteractiveControl>();
        trackerInteractiveControl.Initialize();
        var inMemoryDb = unityContainer.Resolve<IInMemoryDb>();
        inMemoryDb.DeviceContextAppEntity ??= new DeviceContextAppEntity();
        inMemoryDb.DeviceContextAppEntity.TrackerVersion = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString")?.ToString();
        // The device id the device-info push sends (ServerService); the permission reports name the device by it.
        inMemoryDb.DeviceContextAppEntity.DeviceId = Environment.MachineName;
        RememberSignedInUser(unityContainer, inMemoryDb);
        return (Window)trackerInteractiveControl;
    }

    /// <summary>
    /// Keeps the signed-in user between runs: saved at sign-in and at each change of it, emptied at sign-out. The user
    /// saved at the last run is signed in again unless the server's health check turns the token down.
    /// </summary>
    private static void RememberSignedInUser(IUnityContainer unityContainer, IInMemoryDb inMemoryDb)
    {
        var userContextRegistryService = unityContainer.Resolve<IUserContextRegistryService>();
        inMemoryDb.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(IInMemoryDb.UserContextAppEntity))
            {
                return;
            }
            var userContext = inMemoryDb.UserContextAppEntity;
            userContextRegistryService.SaveUserContextToRegistry(userContext ?? new UserContextAppEntity(), null);
            if (userContext != null)
            {
                // The save itself clears IsDirty.
                userContext.PropertyChanged += (_, change) =>
                {
                    if (change.PropertyName != nameof(UserContextAppEntity.IsDirty))
                    {
                        userContextRegistryService.SaveUserContextToRegistry(userContext, change.PropertyName);
                    }
                };
            }
        };

        var savedUserContext = userContextRegistryService.GetUserContextFromRegistry();
        if (!string.IsNullOrWhiteSpace(savedUserContext?.BearerToken))
        {
            inMemoryDb.UserContextAppEntity = savedUserContext;
            Task.Run(async () =>
            {
                if (!await unityContainer.Resolve<IUserService>().CheckTrackerBearerTokenHealth())
                {
                    inMemoryDb.UserContextAppEntity = null;
                }
            });
        }
    }

    /// <summary>
    /// Registers each class once in ApplicationUnityConfig.UnityContainer: the core's server components, this host's
    /// services (its IApiWrapper wraps the core's ApiWrapper), the converters the views look up by name, the view
    /// models and the main window. Registering again replaces every instance.
    /// </summary>
    public static void RegisterComponents()
    {
        var container = ApplicationUnityConfig.UnityContainer;
        ApplicationUnityConfig.RegisterServerComponents();

        container.RegisterSingleton<IIoWrapper, IoWrapper>();
        container.RegisterSingleton<ILoggingManager, MacLoggingManager>();
        container.RegisterSingleton<INativeEnvironmentWrapper, MacNativeEnvironmentWrapper>();
        container.RegisterSingleton<IApiLogger, ApiLogger>();
        container.RegisterSingleton<IKeyActionsLogger, KeyActionsLogger>();
        container.RegisterSingleton<ILockScreenProvider, LockScreenProvider>();
        container.RegisterSingleton<IApiWrapper, ModeReportingApiWrapper>();
        container.RegisterSingleton<ISingleApplicationMutexService, SingleApplicationMutexService>();
        container.RegisterSingleton<IStartUpManagerService, StartUpManagerService>();
        container.RegisterSingleton<ISystemInfoService, SystemInfoService>();
        container.RegisterSingleton<IUserContextRegistryService, UserContextRegistryService>();
        container.RegisterSingleton<ICydaRelUninstallService, CydaRelUninstallService>();
        container.RegisterSingleton<IOsPermissionsService, MacOsPermissionsService>();
        container.RegisterSingleton<IOsSpecificOperationService, OsSpecificOperationService>();
        container.RegisterSingleton<IInactivityInputProvider, InactivityInputProvider>();
        container.RegisterSingleton<IProcessUsageTracker, ProcessUsageTracker>();
        container.RegisterSingleton<ICydaRelDerivedConstantsProvider, DerivedConstantsProvider>();

        ApplicationUnityConfig.RegisterViewComponents();
        container.RegisterSingleton<ITrackerInteractiveControl, TrackerInteractiveControl>();
    }
}
