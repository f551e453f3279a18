/*
 * A Xamarin.Forms page on macOS shows the tracker's interactive view, binds it to a view model
 * taken from the Unity container, and drives the native application window and a status-bar tray
 * item. Initialize must run first: it builds the XAML, resolves the services, makes this page the
 * main page and creates the tray icon, and the other members rely on the fields it fills. Every
 * show or hide goes through the WindowState setter, which hides or unhides the whole NSApplication
 * on the UI thread. View model changes and reminder calls raise the window, button handlers
 * forward to the view model or services, and Dispose hides the app and removes the tray item.
 */
using System;
using System.Diagnostics;
using AppKit;
using Foundation;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackerInteractiveControl : ContentPage, ITrackerInteractiveControl, IDisposable
    {
        private ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private ITaskWrapper _taskWrapper;
        private ILoggingManager _loggingManager;
        /// <summary>
        /// State to return to when the view model stops asking for the window to be on top; it is
        /// swapped with the current state on that change.
        /// </summary>
        private WindowStateEnum _previousWindowState;
        /// <summary>
        /// Starts as Minimize, so the first request for Normal counts as a change and unhides the
        /// application.
        /// </summary>
        private WindowStateEnum _windowState = WindowStateEnum.Minimize;
        private IInMemoryDb _inMemoryDb;
        private NSStatusItem _nSStatusItem;

        private Core.ActivityComponent.Interfaces.IDayActivitySummaryService _dayActivitySummaryService;
        private Core.MaintenanceComponent.Interfaces.ISilentModeHelper _silentModeHelper;

        public WindowStateEnum WindowState
        {
            get { return _windowState; }

            set
            {
                // Logs the requested and current values before the comparison, so requests that
                // change nothing are logged too.
                _loggingManager.Info($"Value is -{value} and _windowState is {_windowState}");

                // Setting the value it already holds does nothing, so hide or unhide is not
                // repeated and the app is not re-activated.
                if (_windowState != value)
                {
                    if (value == WindowStateEnum.Minimize)
                    {
                        // Minimize hides the whole application, not a single window, and the call
                        // is scheduled through the task wrapper on the UI thread.
                        _taskWrapper.ExecuteFunctionInUiThread($"Changing the window state to {value}",
                            () => NSApplication.SharedApplication.Hide(NSApplication.SharedApplication));
                    }
                    else if (value == WindowStateEnum.Normal)
                    {
                        _taskWrapper.ExecuteFunctionInUiThread($"Changing the window state to {value}",
                            () =>
                            {
                                NSApplication.SharedApplication.Unhide(NSApplication.SharedApplication);
                                MakeApplicationOnTopOfWindow();
                            });
                    }

                    // The field is updated by the caller right after the UI work is handed to the
                    // task wrapper.
                    _windowState = value;
                }
            }
        }

        public void Initialize()
        {
            InitializeComponent();

            var unityContainer = ApplicationUnityConfig.UnityContainer;

            _loggingManager = unityContainer.Resolve<ILoggingManager>();
            _loggingManager.Info("TrackerInteractiveControl Initialize hit..");

            _trackerInteractiveViewModel = unityContainer.Resolve<ITrackerInteractiveViewModel>();
            _taskWrapper = unityContainer.Resolve<ITaskWrapper>();
            _dayActivitySummaryService = unityContainer.Resolve<Core.ActivityComponent.Interfaces.IDayActivitySummaryService>();
            _silentModeHelper = unityContainer.Resolve<Core.MaintenanceComponent.Interfaces.ISilentModeHelper>();
            _inMemoryDb = unityContainer.Resolve<IInMemoryDb>();
            _loggingManager = unityContainer.Resolve<ILoggingManager>();
            _inMemoryDb = unityContainer.Resolve<IInMemoryDb>();
            BindingContext = _trackerInteractiveViewModel;
            _trackerInteractiveViewModel.PropertyChanged += OnViewModelPropertyChanged;
            // Defaults to Normal, so clearing the on-top request before it was ever set restores a
            // visible window.
            _previousWindowState = WindowStateEnum.Normal;

            // Replaces the application's main page with this instance, so Initialize needs the
            // Forms application to already exist.
            Application.Current.MainPage = this;

            GenerateTrayIcon();
        }

        void GenerateTrayIcon()
        {
            Utilities.TryCatch("Generating Tray icon...", () =>
            {
                var nsStatusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square);
                nsStatusItem.Button.Image = NSImage.ImageNamed("cydarel.png");
                nsStatusItem.SendActionOn(NSTouchPhase.Any);
                nsStatusItem.Action = new ObjCRuntime.Selector("MenuAction:");
                var statusMenu = new NSMenu();
                // The bundle name comes from the Info.plist and forms the menu label, which reads
                // "Open" followed by that name.
                string name = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleName").ToString();

                var menuItem = new NSMenuItem($"Open {name}", delegate
                {
                    // The menu callback hands BringToForeground to the task wrapper so window
                    // changes run on the UI thread.
                    _taskWrapper.ExecuteFunctionInUiThread("Opening CydaRel application to foreground", BringToForeground);
                });

                statusMenu.AddItem(menuItem);

                nsStatusItem.Menu = statusMenu;

                nsStatusItem.HighlightMode = true;

                // The item is stored only if every step above succeeded, so a failure leaves it
                // null and ClearTrayIcon just logs.
                _nSStatusItem = nsStatusItem;
            });
        }

        void ClearTrayIcon()
        {
            if (_nSStatusItem != null)
            {
                // Removal of the stored item is done on the UI thread, like the other AppKit calls
                // here.
                _taskWrapper.ExecuteFunctionInUiThread("Clearing Status icon", () =>
                {
                    NSStatusBar.SystemStatusBar.RemoveStatusItem(_nSStatusItem);
                });
            }
            else
            {
                _loggingManager.Info("No tray icon item found");
            }
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Acts only on the on-top property and only when the app is not in silent mode; any
            // other case goes to the debug log.
            if (e.PropertyName == "IsWindowShouldBeDisplayedOnTop" && _silentModeHelper.IsTheApplicationRunningInSilentMode(false) == false)
            {
                _taskWrapper.ExecuteFunctionInUiThread("Maximizing window because window should be on top", () =>
                {
                    // Example: the window is Minimize and the flag turns true, so previous becomes
                    // Minimize and the window goes Normal; when the flag turns false the two swap,
                    // giving a Minimize window and a Normal previous state.
                    if (_trackerInteractiveViewModel.IsWindowShouldBeDisplayedOnTop)
                    {
                        _previousWindowState = WindowState;
                        WindowState = WindowStateEnum.Normal;
                        MakeApplicationOnTopOfWindow();
                    }
                    else
                    {
                        // Both values are copied first because the setter reads and writes the
                        // field being swapped.
                        var tempWindowState = _previousWindowState;
                        var tempPrevWindowState = WindowState;

                        WindowState = tempWindowState;
                        _previousWindowState = tempPrevWindowState;
                    }
                });
            }
            else
            {
                _loggingManager.Debug("Not displaying application on top because the app in silent mode");
            }
        }

        /// <summary>
        /// Activation is called directly because the setter skips its own activation when the state
        /// is already Normal.
        /// </summary>
        public void BringToForeground()
        {
            Utilities.TryCatch("Bringing application to foreground...", () =>
            {
                WindowState = WindowStateEnum.Normal;
                MakeApplicationOnTopOfWindow();
            });
        }

        public void HideApplicationFromForeground()
        {
        }

        public void ExitFromCydaRel()
        {
            _taskWrapper.ExecuteFunctionInUiThread("Exiting from CydaRel",
                () => { NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication); });
        }

        /// <summary>
        /// Both reminder calls use the same highlight, which shows the app and brings it to the
        /// front.
        /// </summary>
        public void RemindUserOnAutoResume()
        {
            HighlightWindow();
        }

        public void RemindUserToResumeBreak()
        {
            HighlightWindow();
        }

        private void HighlightWindow()
        {
            _taskWrapper.ExecuteFunctionInUiThread("Highlight window to user", () =>
            {
                WindowState = WindowStateEnum.Normal;
                MakeApplicationOnTopOfWindow();
            });
        }

        private void MakeApplicationOnTopOfWindow()
        {
            Utilities.TryCatch("Bringing app on top of all windows", () =>
            {
                NSApplication nsApplication = NSApplication.SharedApplication;
                // Passing true brings this app forward even while another app is active.
                nsApplication.ActivateIgnoringOtherApps(true);
                nsApplication.AccessibilityFrontmost = true;
            });
        }

        private void OnPlayStoreClicked(object sender, EventArgs e)
        {
            Utilities.TryCatch("On Play store clicked...", () =>
            {
                if (_trackerInteractiveViewModel != null)
                {
                    _trackerInteractiveViewModel.IsPlayStorePopupVisible = true;
                }
            });
        }

        /// <summary>
        /// The field is forced to Normal first so the setter sees a change and hides the app even
        /// if the field already said Minimize; previous is set to Minimize so a later clear of the
        /// on-top request restores the minimized state.
        /// </summary>
        private void OnMinimizeClicked(object sender, EventArgs e)
        {
            _windowState = WindowStateEnum.Normal;
            _previousWindowState = WindowStateEnum.Minimize;
            WindowState = WindowStateEnum.Minimize;
        }

        public void Dispose()
        {
            Utilities.TryCatch("Interactive view getting disposed...", () =>
            {
                // Without a task wrapper, which Initialize resolves, nothing is hidden or removed.
                if (_taskWrapper != null)
                {
                    _taskWrapper.ExecuteFunctionInUiThread("Hiding the window from dispose", () =>
                    {
                        WindowState = WindowStateEnum.Minimize;
                    });

                    ClearTrayIcon();
                }
            });
        }

        private void OnExitFromCydaRel(object sender, EventArgs e)
        {
            Utilities.TryCatch("On Exit clicked...", () =>
            {
                // The exit flag is set in the shared in-memory database before ExitSync starts, so
                // code that reads it can see the exit is under way.
                _inMemoryDb.IsExitInProgress = true;
                _dayActivitySummaryService.ExitSync("User Requested", null);
            });
        }

        private void OnLogoutClicked(object sender, EventArgs e)
        {
            Utilities.TryCatch("On Logout clicked...", () =>
            {
                _trackerInteractiveViewModel.LogoutCommandHandler();
            });
        }

        private void NavigateToMyDashBoard(object sender, EventArgs e)
        {
            Utilities.TryCatch("Navigating to dashboard...", () =>
            {
                // The URL string comes from the view model and is started as a process.
                Process.Start(new ProcessStartInfo(_trackerInteractiveViewModel.SetDashboardUrl()));
            });
        }

        private void OnSwitchView(object sender, EventArgs e)
        {
            Utilities.TryCatch("Switch view checked", () =>
            {
                // Switching needs the user context, so without it the handler logs an error and
                // returns.
                if (_inMemoryDb.UserContextAppEntity == null)
                {
                    _loggingManager.Error("User Context App Entity is null. So, ignoring.");
                    return;
                }

                _trackerInteractiveViewModel.SwitchToOtherRepresentation();
            });
        }

        private void NavigateToEditTime(object sender, EventArgs e)
        {
            Utilities.TryCatch("Navigating to edit time...", () =>
            {
                Process.Start(new ProcessStartInfo(_trackerInteractiveViewModel.SetEditTimeUrl()));
            });
        }

        private void OnAppStoreClicked(object sender, EventArgs e)
        {
            Utilities.TryCatch("On Play store clicked...", () =>
            {
                // The null check keeps the handler from failing if it fires before Initialize has
                // set the view model.
                if (_trackerInteractiveViewModel != null)
                {
                    _trackerInteractiveViewModel.IsAppStorePopupVisible = true;
                }
            });
        }
    }
}
