/*
 * Hosts the tracker's interactive Avalonia window and makes it follow its view model, including a
 * full-screen blocking mode. Initialize must be called first: it resolves services from the Unity
 * container, sets the view model as DataContext and subscribes to view model and window events.
 * View model changes on IsWindowShouldBeDisplayedOnTop swap the window state with a saved one.
 * Changes on IsIdleFullConfirmationVisible remove the overlay and reposition the view.
 * ToggleFullScreenOverlay makes one topmost overlay window per screen, using Objective-C runtime
 * calls on macOS and X11 calls reached through reflection on Linux. Unload or closing removes the
 * handlers, unless Dispose has already set _disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CydaRel.Tracker.Avalonia.Helpers;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using Unity;
using X11;
using Window = Avalonia.Controls.Window;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public partial class TrackerInteractiveControl : Window, ITrackerInteractiveControl, IDisposable
{
    /// <summary>
    /// Stays null until Initialize resolves it. Its PropertyChanged event drives most window
    /// behaviour, and it is also the DataContext of every overlay window.
    /// </summary>
    private ITrackerInteractiveViewModel? _trackerInteractiveViewModel;
    /// <summary>
    /// This and the other service fields are set only in Initialize. Most handlers use them without
    /// null checks, so they assume Initialize has already run.
    /// </summary>
    private ITaskWrapper _taskWrapper;
    private IInMemoryDb _inMemoryDb;
    private ILoggingManager _loggingManager;
    private IDayActivitySummaryService _dayActivitySummaryService;
    private IApplicationDateTimeService? _applicationDateTimeService;
    /// <summary>
    /// Last value of IsIdleFullConfirmationVisible that was acted on. It starts false, and
    /// OnViewModelPropertyChanged reacts only when the view model's value differs from it.
    /// </summary>
    private bool _currentIdleConfirmValue { get; set; }
    /// <summary>
    /// Static, so it is shared by every instance of this window. DisposeTrayIcon hides it, disposes
    /// it and clears it to null.
    /// </summary>
    private static TrayIcon _notifyIcon;
    private IConfigManager _configManager;
    /// <summary>
    /// Set when the window becomes minimized and cleared when it next returns to Normal. Only
    /// OnWindowStateChanged changes it.
    /// </summary>
    private bool _wasMinimized = false;
    /// <summary>
    /// Set only by Dispose. Once it is true, CleanupEventHandlers returns without doing anything.
    /// </summary>
    private bool _disposed = false;
    /// <summary>
    /// State to go back to when the view model stops asking for the window on top. It is swapped
    /// with the current state rather than simply restored, so the two values trade places on each
    /// toggle.
    /// </summary>
    private WindowState _previousWindowState;
    
    // Store previous presentation options
    private ulong _savedPresentationOptions;
    
    // NSWindow level constants
    public const int NSNormalWindowLevel = 0;
    /// <summary>
    /// Level passed to setLevel: for the main window and the overlays in full-screen mode, in place
    /// of the normal level 0.
    /// </summary>
    public const int NSScreenSaverWindowLevel = 1000;


    
    // Track secondary blackout windows to properly close them
    private readonly List<Window> _secondaryOverlays = new();
    
    // macOS Objective-C runtime interop for window level
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "sel_registerName")]
    private static extern IntPtr sel_registerName(string selector);
    
    /// <summary>
    /// objc_msgSend is bound several times because its arguments and return type depend on the
    /// selector sent. Each extern here fixes one shape, and this one takes one int argument for
    /// setLevel:.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern void objc_msgSend_setWindowLevel(IntPtr receiver, IntPtr selector, int level);
    
    /// <summary>
    /// Shape with one pointer-sized argument, used for setPanelClass: and setCollectionBehavior:.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern void objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg);
    
    /// <summary>
    /// Looks up an Objective-C class by name. The runtime returns zero when no class has that name,
    /// which callers check.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_getClass")]
    private static extern IntPtr objc_getClass(string className);
    
    /// <summary>
    /// Shape with no arguments that returns an object pointer, used for sharedApplication.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend(IntPtr receiver, IntPtr selector);
    
    /// <summary>
    /// Shape that returns an unsigned integer, used to read presentationOptions.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern ulong objc_msgSend_ulong(IntPtr receiver, IntPtr selector);
    
    /// <summary>
    /// Shape with one unsigned integer argument, used for setPresentationOptions:.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern void objc_msgSend_void_ulong(IntPtr receiver, IntPtr selector, ulong arg);
    
    /// <summary>
    /// BOOL return marshalled as a single byte, used for respondsToSelector: checks.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool objc_msgSend_bool_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg);

    /// <summary>
    /// Does nothing. A window built only through this constructor has no DataContext, services or
    /// event handlers until Initialize is called.
    /// </summary>
    public TrackerInteractiveControl()
    {
    }


    /// <summary>
    ///     This method is used to initialize the object from the outside.
    /// </summary>
    public void Initialize()
    {
        // Posted to the UI thread, so when Initialize runs on that thread the XAML is loaded after
        // the rest of this method returns. Named controls such as InnerBorder exist only after
        // that.
        Dispatcher.UIThread.Post(() =>
        {
            InitializeComponent();
        });
        // OnLoaded switches the window to size itself to its content once it is loaded.
        Loaded += OnLoaded;
        WindowDragHelper.EnableDragMove(this);
        
        // The logger is resolved before anything else so that the steps after it can write log
        // entries.
        _loggingManager = ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();
        _loggingManager.Info("TrackerInteractiveControl Initialize hit..");
        _trackerInteractiveViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel>();
        // DataContext is assigned before the view model's PropertyChanged is subscribed.
        DataContext = _trackerInteractiveViewModel;
        
        // Defaults to Normal, so the first time the on-top request is turned off the window goes
        // back to Normal.
        _previousWindowState = WindowState.Normal;
        // From here on, every view model property change is routed through
        // OnViewModelPropertyChanged.
        _trackerInteractiveViewModel.PropertyChanged += OnViewModelPropertyChanged;
        _taskWrapper = ApplicationUnityConfig.UnityContainer.Resolve<ITaskWrapper>();
        _inMemoryDb = ApplicationUnityConfig.UnityContainer.Resolve<IInMemoryDb>();
        _dayActivitySummaryService = ApplicationUnityConfig.UnityContainer.Resolve<IDayActivitySummaryService>();
        _applicationDateTimeService = ApplicationUnityConfig.UnityContainer.Resolve<IApplicationDateTimeService>();
        _configManager = ApplicationUnityConfig.UnityContainer.Resolve<IConfigManager>();
        ShowInTaskbar = true;
        // Avalonia raises PropertyChanged for every property of the window. OnWindowStateChanged
        // picks out the WindowState changes.
        PropertyChanged += OnWindowStateChanged;
        // Unloading the window runs CleanupEventHandlers.
        Unloaded += OnWindowUnloaded;
    }

    /// <summary>
    /// This method will be called, when window sate get changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnWindowStateChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Handles only WindowState changes and ignores every other window property.
        if (e.Property == WindowStateProperty)
        {
            if (WindowState == WindowState.Minimized)
            {
                _wasMinimized = true;
                // Topmost is cleared through a posted action, which runs after the current
                // state-change notification has finished.
                Dispatcher.UIThread.Post(() => { this.Topmost = false; });
            }
            else if (_wasMinimized && WindowState == WindowState.Normal)
            {
                // A later minimize sets the flag again, so it only records whether the window is
                // minimized right now.
                _wasMinimized = false;
            }
        }
    }

    /// <summary>
    /// One of two paths into cleanup. The other is OnWindowClosing, so cleanup can run twice, and
    /// removing handlers that are already gone does nothing.
    /// </summary>
    private void OnWindowUnloaded(object? sender, RoutedEventArgs e) => CleanupEventHandlers();

    /// <summary>
    /// Performs cleanup of event handlers to prevent memory leaks
    /// </summary>
    private void CleanupEventHandlers()
    {
        // Returns early after Dispose. Before Dispose there is no guard, so every unload or close
        // repeats the cleanup.
        if (_disposed) 
            return;

        try
        {
            // Null-conditional logging lets cleanup run even if Initialize never resolved the
            // logger.
            _loggingManager?.Info("Cleaning up TrackerInteractiveControl event handlers...");
            
            // Clean up view model event handlers
            if (_trackerInteractiveViewModel != null)
            {
                // The view model is resolved from the container, so removing this subscription
                // keeps that view model from holding a reference back to this window.
                _trackerInteractiveViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
            
            // Clean up window event handlers
            this.PropertyChanged -= OnWindowStateChanged;
            // After the handlers are removed, the overlay is toggled off. That closes the visible
            // overlay windows and, on macOS, restores the saved presentation options.
            this.Loaded -= OnLoaded;
            this.Unloaded -= OnWindowUnloaded;
            
            // Clean up overlay resources and event handlers
            ToggleFullScreenOverlay(false);
            _loggingManager?.Info("TrackerInteractiveControl cleanup completed");
        }
        catch (Exception e)
        {
            // Errors are logged and not rethrown, so a failure here never stops the window from
            // unloading or closing.
            _loggingManager?.Error("Error during TrackerInteractiveControl cleanup", e);
        }
    }

    /// <summary>
    /// Occurred when window loaded.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnLoaded(object sender, RoutedEventArgs e) => this.SizeToContent = SizeToContent.WidthAndHeight;

    /// <summary>
    /// This method will be called when current view model state is changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The event may be raised on any thread, so all the work is posted to the UI thread first
        // and then handed to the task wrapper.
        Dispatcher.UIThread.Post(() =>
        {
            // Matched against a property name string, so renaming the view model property would
            // quietly stop this branch from running.
            if (e.PropertyName == "IsWindowShouldBeDisplayedOnTop")
                _taskWrapper.ExecuteFunctionInUiThread("Maximizing window because window should be on top",
                    () =>
                    {
                        // Example: the window is Minimized and the flag turns true.
                        // _previousWindowState becomes Minimized and the window becomes Normal.
                        // When the flag turns false, they swap back: the window is Minimized again
                        // and _previousWindowState is Normal.
                        if (_trackerInteractiveViewModel!.IsWindowShouldBeDisplayedOnTop)
                        {
                            _previousWindowState = WindowState;
                            WindowState = WindowState.Normal;
                        }
                        else
                        {
                            //Un-Hide the Window only if not in the BlockOnIdle state..
                            if (_inMemoryDb.TrackerConfigFromServer.TrackerSettings.BlockScreensOnIdle == false)
                            {
                                // A three-step swap. It is skipped while BlockScreensOnIdle is on,
                                // and then the window keeps its current state.
                                var temp = _previousWindowState;
                                _previousWindowState = WindowState;
                                WindowState = temp;
                            }
                        }
                    });

            // It is because, when full time off is applied, then mouse pointer has freedom to click anywhere even 
            // other windows
            if (e.PropertyName == "IsIdleFullConfirmationVisible" &&
                _currentIdleConfirmValue != _trackerInteractiveViewModel!.IsIdleFullConfirmationVisible)
            {
                // Runs only when the visibility actually changed, so repeated notifications with
                // the same value schedule nothing.
                _taskWrapper.ExecuteFunctionInUiThread("Maximizing window because window should be on top",
                    () =>
                    {
                        // Whichever branch runs, the overlay is removed. Then on macOS the inner
                        // border is reset to its default centred position, and on other systems
                        // the window is brought to the front and centred.
                        if (_trackerInteractiveViewModel!.IsIdleFullConfirmationVisible == true &&
                            _inMemoryDb.TrackerConfigFromServer.TrackerSettings.BlockScreensOnIdle == true)
                        {
                            // Called with false here, so no overlay is created on this path. Only
                            // the existing overlays are closed and macOS presentation options are
                            // restored.
                            ToggleFullScreenOverlay(false);
                            if (OperatingSystem.IsMacOS())
                            {
                                // Passing false only clears InnerBorder's margin and centres it,
                                // without measuring the screen.
                                CenterViewOnPrimaryScreen(false);
                            }
                            else
                            {
                                BringViewToForeground();
                            }
                        }
                        else
                        {
                            ToggleFullScreenOverlay(false);
                            if (OperatingSystem.IsMacOS())
                            {
                                CenterViewOnPrimaryScreen(false);
                            }
                            else
                            {
                                BringViewToForeground();
                            }
                        }
                    });
                
                // Recorded when the work is scheduled, not when it finishes, so the next
                // notification is compared with this new value.
                _currentIdleConfirmValue = _trackerInteractiveViewModel!.IsIdleFullConfirmationVisible;
            }
        });
    }

    /// <summary>
    /// Manages full-screen overlay creation/teardown for all displays with enhanced macOS and Linux support on the UI thread.
    /// </summary>
    /// <param name="enableFullScreen">True to show overlay, false to hide it</param>
    public void ToggleFullScreenOverlay(bool enableFullScreen)
    {
        // Must be invoked on UI thread
        Dispatcher.UIThread.Post(() =>
        {
            // Close existing secondary overlay windows
            foreach (var w in _secondaryOverlays)
            {
                // Only visible overlays are closed. Hidden ones are simply dropped when the list
                // is cleared. These Close calls are programmatic, so the Closing handler attached
                // below does not cancel them.
                if (!w.IsVisible) continue;
                w.Close();
                _loggingManager?.Info("Secondary blackout window closed before re-toggling.");
            }
            // Each toggle starts with an empty list, so enabling twice closes the first set of
            // overlays before the second set is created.
            _secondaryOverlays.Clear();

            // On macOS, enable elevated NSPanel mode
            if (enableFullScreen && OperatingSystem.IsMacOS())
            {
                // Set native panel subclass and options
                try
                {
                    // Both the class and the shared application must exist before anything is sent
                    // to the application.
                    var nsPanel = objc_getClass("NSPanel");
                    var sharedApp = GetSharedApplication();
                    if (nsPanel != IntPtr.Zero && sharedApp != IntPtr.Zero)
                    {
                        // respondsToSelector: is checked first because sending a selector that
                        // NSApplication does not implement raises an Objective-C exception.
                        var setMethod = sel_registerName("setPanelClass:");
                        if (objc_msgSend_bool_IntPtr(sharedApp, sel_registerName("respondsToSelector:"), setMethod))
                            objc_msgSend_IntPtr(sharedApp, setMethod, nsPanel);
                    }

                    // Save and set presentation options to hide menu bar and Dock during overlay
                    SetPresentationOptions(
                        NSApplicationPresentationOptions.HideMenuBar |
                        NSApplicationPresentationOptions.HideDock |
                        NSApplicationPresentationOptions.DisableForceQuit);
                }
                catch (Exception ex)
                {
                    // Errors go to the console rather than to the logging manager. The overlay is
                    // still created afterwards.
                    System.Console.WriteLine($"Error configuring NSPanel mode: {ex}");
                }
            }

            if (enableFullScreen)
            {
                // The main window also goes full screen and topmost, and so do the overlays
                // created below.
                this.WindowState = WindowState.FullScreen;
                this.Topmost = true;
                // Set native window levels
                if (OperatingSystem.IsMacOS())
                {
                    // For a top-level window, VisualRoot is the window itself, so this cast
                    // targets this window.
                    SetWindowLevel((Window)VisualRoot!, NSScreenSaverWindowLevel);
                    // Sets the full-screen auxiliary collection behaviour, which lets this window
                    // share a space with a full-screen window.
                    EnableFullscreenAuxMode((Window)VisualRoot!);
                }
                else if (OperatingSystem.IsLinux())
                {
                    try
                    {
                        // Reads a private field of Avalonia's platform window by reflection. If
                        // the field is missing, handle stays null and the Linux step is skipped.
                        var platformImpl = this.PlatformImpl;
                        var handleField = platformImpl.GetType().GetField("_handle",
                            BindingFlags.NonPublic | BindingFlags.Instance);
                        var handle = handleField?.GetValue(platformImpl);
                        if (handle is not null)
                        {
                            // The boxed handle is unboxed to a pointer and widened to the X window
                            // id that XLibManager expects.
                            var windowId = (ulong)(IntPtr)handle;

                            // The XLibManager is disposed when this block ends.
                            using var xlib = new XLibManager();
                            xlib.RaiseWindow((X11.Window)windowId);

                            // Request immediate focus
                            var x11Info = platformImpl.GetType().GetField("_x11",
                                    BindingFlags.Instance | BindingFlags.NonPublic)
                                ?.GetValue(platformImpl);

                            // If _x11 or Display cannot be read, unboxing the null result throws,
                            // and the empty catch ends the Linux step quietly.
                            var display = (IntPtr)x11Info?.GetType().GetProperty("Display")?.GetValue(x11Info)!;
                            if (display != IntPtr.Zero)
                            {
                                xlib.SetUserTime(display, (X11.Window)windowId, 0);
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // Create a blackout window for each screen
                foreach (var scr in this.Screens.All)
                {
                    // Create overlay window with Canvas background
                    var overlayWin = new Window
                    {
                        // Window properties: full-screen, transparent, no decorations or taskbar entry
                        WindowStartupLocation = WindowStartupLocation.Manual,
                        Position = scr.Bounds.Position,
                        WindowState = WindowState.FullScreen,
                        SystemDecorations = SystemDecorations.None,
                        CanResize = false,
                        Background = Brushes.Transparent,
                        TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent },
                        Topmost = true,
                        ShowInTaskbar = false,
                        DataContext = _trackerInteractiveViewModel,
                    };

                    // Each overlay is shown at its screen's bounds origin, with the same
                    // DataContext as the main window, so its bindings read the same view model.
                    overlayWin.Show();
                    overlayWin.Focus();

                    // Once the window is realized, set its level for macOS blockout
                    overlayWin.Loaded += (_, _) =>
                    {
                        // The native level is set in Loaded, once a platform handle exists.
                        // SetWindowLevel returns without doing anything while TryGetPlatformHandle
                        // gives null.
                        if (OperatingSystem.IsMacOS())
                            SetWindowLevel(overlayWin, NSScreenSaverWindowLevel);
                    };

                    overlayWin.Closing += (_, e) =>
                    {
                        // Cancels every close that did not come from code, such as a user close,
                        // so only Close calls like the one above can remove an overlay.
                        e.Cancel = !e.IsProgrammatic;
                    };

                    // Stored so the next call to this method can close this overlay.
                    _secondaryOverlays.Add(overlayWin);

                    overlayWin.Opened += (s, e) =>
                    {
                        _loggingManager?.Info("OverlayWindow Opened.");
                    };
                }
            }
            else
            {
                // Restore presentation options on macOS
                if (OperatingSystem.IsMacOS())
                {
                    // The disable path only restores presentation options. It does not change the
                    // main window's WindowState or Topmost.
                    RestorePresentationOptions();
                }
            }
        });
    }

    /// <summary>
    /// Set NSApplication.presentationOptions and save current value
    /// </summary>
    private void SetPresentationOptions(NSApplicationPresentationOptions options)
    {
        // Outside macOS this does nothing, so the Objective-C calls below run only where libobjc
        // exists.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return;

        try
        {
            var sharedApp = GetSharedApplication();
            if (sharedApp == IntPtr.Zero)
                return;

            // Capture existing presentationOptions
            var getMethod = sel_registerName("presentationOptions");
            // The current options are read before the new ones are written. Each enable overwrites
            // the saved value, so restore returns to the options that were in place before the
            // latest enable.
            _savedPresentationOptions = objc_msgSend_ulong(sharedApp, getMethod);

            // Set new presentationOptions
            var setMethod = sel_registerName("setPresentationOptions:");
            // The caller combines the flag values, and the enum is passed as one unsigned integer.
            objc_msgSend_void_ulong(sharedApp, setMethod, (ulong)options);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error setting presentation options: {ex}");
        }
    }

    /// <summary>
    /// Restore previously saved presentation options
    /// </summary>
    private void RestorePresentationOptions()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return;

        try
        {
            var sharedApp = GetSharedApplication();
            if (sharedApp == IntPtr.Zero)
                return;

            // Restore saved presentationOptions
            var setMethod = sel_registerName("setPresentationOptions:");
            // Writes back whatever was last saved. If SetPresentationOptions never ran, the field
            // still holds its default of 0, and that is what gets written.
            objc_msgSend_void_ulong(sharedApp, setMethod, _savedPresentationOptions);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error restoring presentation options: {ex}");
        }
    }

    /// <summary>
    /// Get NSApplication.sharedApplication instance
    /// </summary>
    private static IntPtr GetSharedApplication()
    {
        // Chains objc_getClass and sharedApplication. If the class lookup gives zero, the message
        // is sent to zero, and callers check the result for zero.
        var nsApplicationClass = objc_getClass("NSApplication");
        var sharedAppSelector = sel_registerName("sharedApplication");
        return objc_msgSend(nsApplicationClass, sharedAppSelector);
    }

    /// <summary>
    /// Public and static, so it can be used on any window. It sends setLevel: to the window's
    /// native platform handle and does nothing outside macOS.
    /// </summary>
    public static void SetWindowLevel(Window w, int level)
    {
        // Only macOS
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return;

        // TryGetPlatformHandle gives null before the window is realized. That is why overlays set
        // their level from Loaded.
        var platformHandle = w.TryGetPlatformHandle();
        if (platformHandle == null) return;

        var nsView = platformHandle.Handle;
        var selector = sel_registerName("setLevel:");
        objc_msgSend_setWindowLevel(nsView, selector, level);
    }

    /// <summary>
    /// Sends setCollectionBehavior: with exactly 256, so any other collection-behaviour bits on the
    /// window are replaced rather than combined.
    /// </summary>
    public static void EnableFullscreenAuxMode(Window w)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return;

        var platformHandle = w.TryGetPlatformHandle();
        if (platformHandle == null) return;

        var nsView = platformHandle.Handle;
        var selector = sel_registerName("setCollectionBehavior:");

        // NSWindowCollectionBehaviorFullScreenAuxiliary == 1 << 8 == 256
        objc_msgSend_IntPtr(
            nsView,
            selector,
            (nint)256);
    }

    /// <summary>
    /// Raises the window through X11. It has no operating-system check of its own, so callers such
    /// as BringViewToForeground call it only on Linux.
    /// </summary>
    public void RaiseWindow()
    {
        Dispatcher.UIThread.Post(() =>
        {
            var current = this.VisualRoot as Window;
            if (current != null && current.PlatformImpl != null)
            {
                var impl = current.PlatformImpl; // IWindowImpl

                // 1) read internal field _handle (XLibWindow) via reflection
                var handleField = impl.GetType()
                    .GetField("_handle", BindingFlags.Instance | BindingFlags.NonPublic);

                if (handleField != null)
                {
                    var x11Handle = handleField.GetValue(impl);
                    if (x11Handle != null)
                    {
                        // Same conversion as in ToggleFullScreenOverlay: the private _handle value
                        // is unboxed and widened to an X window id.
                        var windowId = (ulong)(nint)x11Handle;

                        using var xlib = new XLibManager();

                        // 2) first send request _NET_ACTIVE_WINDOW
                        xlib.RaiseWindow((X11.Window)windowId);

                        // 3) Set user time via our XLibManager
                        var x11Info = impl.GetType().GetField("_x11",
                                BindingFlags.Instance | BindingFlags.NonPublic)
                            ?.GetValue(impl);
                        // The display is taken from the private _x11 object. SetUserTime below is
                        // skipped when this gives zero.
                        var display = (nint)x11Info?.GetType().GetProperty("Display")?.GetValue(x11Info)!;

                        if (display != IntPtr.Zero)
                        {
                            xlib.SetUserTime(display, (X11.Window)windowId, 0);
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// With blockScreen true, InnerBorder gets a margin based on the primary screen's working area
    /// and the border's measured size, or 650 when it has not been measured yet. Example: a
    /// 1920×1040 working area with an unmeasured border gives a margin of 635 on the left and 195
    /// on top.
    /// </summary>
    public void CenterViewOnPrimaryScreen(bool blockScreen)
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (blockScreen)
            {
                var primaryScreen = this.Screens.Primary;
                // With no primary screen reported, the layout is left unchanged.
                if (primaryScreen == null) return;

                // Full screen dimensions of the primary screen
                var screenWidth = primaryScreen.WorkingArea.Width;
                var screenHeight = primaryScreen.WorkingArea.Height;

                // Get the actual bounds of the InnerBorder if available, or use predefined values
                // Use fallback values if actual bounds are not yet computed
                double innerBorderWidth = InnerBorder.Bounds.Width > 0 ? InnerBorder.Bounds.Width : 650;
                double innerBorderHeight = InnerBorder.Bounds.Height > 0 ? InnerBorder.Bounds.Height : 650;

                // Calculate center position  
                var xOffset = (screenWidth - innerBorderWidth) / 2;
                var yOffset = (screenHeight - innerBorderHeight) / 2;

                // Apply positioning with Margin
                InnerBorder.HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Center;
                InnerBorder.VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
                InnerBorder.Margin = new Thickness(xOffset, yOffset, 0, 0);
            }
            else
            {
                // Reset position to default
                InnerBorder.Margin = new Thickness(0);
                // With blockScreen false, the custom margin is cleared and the default centred
                // layout is restored.
                InnerBorder.HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Center;
                InnerBorder.VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
            }
        });
    }

    /// <summary>
    /// Brings the current application window to the foreground.
    /// </summary>
    public void BringToForeground()
    {
        // Goes through the task wrapper, and BringViewToForeground itself posts to the UI thread,
        // so the work runs after both hand-offs.
        _loggingManager.Info("Bringing the application to foreground.");
        _taskWrapper.ExecuteFunctionInUiThread(null, BringViewToForeground);
    }

    public void BringViewToForeground()
    {
        Dispatcher.UIThread.Post(() =>
        {
            _loggingManager.Enter("BringViewToForeground()");
            // Also covers the macOS minimize, which hides the window instead of minimizing it, so
            // a hidden window is shown again before it is activated.
            if (WindowState == WindowState.Minimized || !IsVisible)
            {
                this.Show();
                WindowState = WindowState.Normal;
            }

            Activate();

            // Focus is taken only while the idle view model is not showing its work description,
            // so focus is left alone while that description is shown.
            if (ApplicationUnityConfig.UnityContainer.Resolve<IIdleTimeConfirmationViewModel>()
                .IsWorkDescriptionVisible == false)
                Focus();
            // On Linux the window is also raised through X11, in addition to Activate.
            if (OperatingSystem.IsLinux())
            {
                RaiseWindow();
            }

            var primaryScreen = this.Screens.Primary;
            if (primaryScreen != null)
            {
                // Compute working area on primary monitor
                var workingArea = primaryScreen.WorkingArea;

                // Compute top-left so that window is centered within the working area
                double x = workingArea.X + (workingArea.Width - this.Width) / 2;
                // Example: a working area at (0,0) of 1920×1080 and a 400×300 window give the
                // top-left corner (760, 390).
                double y = workingArea.Y + (workingArea.Height - this.Height) / 2;

                // Fractions are truncated by the int casts.
                this.Position = new PixelPoint((int)x, (int)y);
            }
        });
    }

    /// <summary>
    ///     Window mouse down event. This will be used to drag the window.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TrackerInteractiveControl_OnMouseDown(object sender, PointerPressedEventArgs e)
    {
        //To Bypass Event when window getting dragged
        Utilities.TryCatch(null, () =>
        {
            var pointer = e.GetCurrentPoint(this);
            // Only logs. It logs for left-button presses, unless the full idle confirmation is
            // visible while BlockScreensOnIdle is on.
            if (e.Properties.PointerUpdateKind == PointerUpdateKind.LeftButtonPressed)
                //Bypass when, idle time dialog is opened and manual time off is on.
                if (!_trackerInteractiveViewModel.IsIdleFullConfirmationVisible ||
                    !_inMemoryDb.TrackerConfigFromServer.TrackerSettings.BlockScreensOnIdle)
                    ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>()
                        .Info("User dragging the window.");
        });
    }

    /// <summary>
    ///     Tracker interactive view is getting closed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void OnWindowClosing(object sender, WindowClosingEventArgs e)
    {
        try
        {
            _loggingManager.Info("OnWindowClosing- Window getting closed....");
            
            // Clean up event handlers before closing
            CleanupEventHandlers();

            // The exit flag is set before the sync starts. The method is async void, so the try
            // block is what catches failures from the awaited sync.
            _inMemoryDb.IsExitInProgress = true;
            await _dayActivitySummaryService.CrashSync("User Closed from Task Bar").ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _loggingManager.Error("Error while window getting closed....", ex);
        }
    }


    /// <summary>
    /// Exit sequence: set the exit flag, await ExitSync, then shut down. If the sync throws,
    /// Shutdown is skipped and only the error is logged. Because of ConfigureAwait(false), Shutdown
    /// may run off the UI thread.
    /// </summary>
    private async void OnExitFromCydaRel(object sender, RoutedEventArgs e)
    {
        try
        {
            _loggingManager.Info("OnWindowClosing- User Requested Exit link....");
            _inMemoryDb.IsExitInProgress = true;
            await _dayActivitySummaryService.ExitSync("User Closed from Exit Link",null).ConfigureAwait(false);
            ApplicationUnityConfig.UnityContainer.Resolve<IOsSpecificOperationService>().Shutdown();
        }
        catch (Exception ex)
        {
            _loggingManager.Error("Error while window getting closed....", ex);
        }
    }

    /// <summary>
    /// Dispose releases nothing itself. Setting _disposed makes every later CleanupEventHandlers
    /// call return at once, so handlers still attached at that point stay attached.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        Utilities.TryCatch("Interactive view getting disposed...", () =>
        {
        });

        _disposed = true;
    }

    private void OnPlayStoreClicked(object sender, PointerPressedEventArgs e)
    {
        Utilities.TryCatch("On Play store clicked...", () =>
        {
            if (_trackerInteractiveViewModel != null)
            {
                var userNotification = ApplicationUnityConfig.UnityContainer.Resolve<IUserNotificationViewModel>();
                // The pattern matches when the notification view model is null or visible, so the
                // popup opens only when a notification view model exists and is hidden.
                if (userNotification is not { IsVisible: false }) return;
                _trackerInteractiveViewModel.IsPlayStorePopupVisible = true;
            }
        });
    }

    /// <summary>
    /// On macOS the window is hidden instead of minimized. Elsewhere _previousWindowState is set to
    /// Minimized too, so a later on-top toggle off sends the window back to Minimized.
    /// </summary>
    private void OnMinimizeClicked(object sender, PointerReleasedEventArgs e)
    {
        if (OperatingSystem.IsMacOS() == true)
        {
            this.Hide();
        }
        else
        {
            _previousWindowState = WindowState.Minimized;
            WindowState = WindowState.Minimized;
        }
    }

    private void OnCloseTroubleshootMessagePopUp(object sender, PointerPressedEventArgs e)
    {
        // Both troubleshooting popups are closed together, then the view model recomputes its
        // visibility state.
        _trackerInteractiveViewModel!.IsSyncMessagePopupOpened = false;
        _trackerInteractiveViewModel!.IsNotStartedAlertMessagePopUpOpened = false;
        _trackerInteractiveViewModel.RefreshVisibilities();
    }

    /// <summary>
    /// Opens the dashboard address returned by the view model with the platform's default handler.
    /// On any other system nothing is opened.
    /// </summary>
    private void NavigateToMyDashBoard(object sender, PointerPressedEventArgs e)
    {
        Utilities.TryCatch("Navigating to dashboard...", () =>
        {
            var url = _trackerInteractiveViewModel!.SetDashboardUrl();

            // Open the URL using the default browser based on OS
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Windows
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Linux
                Process.Start("xdg-open", new[] { url });
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // macOS
                Process.Start("open", new[] { url });
            }
        });
    }

    /// <summary>
    /// Same opening steps as NavigateToMyDashBoard, using the edit-time address.
    /// </summary>
    private void NavigateToEditTime(object sender, PointerPressedEventArgs e)
    {
        Utilities.TryCatch("Navigating to edit time...", () =>
        {
            var url = _trackerInteractiveViewModel!.SetEditTimeUrl();

            // Open the URL using the default browser based on OS
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Windows
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Linux
                Process.Start("xdg-open", new[] { url });
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // macOS
                Process.Start("open", new[] { url });
            }
        });
    }

    private void OnSwitchView(object sender, PointerPressedEventArgs e)
    {
        Utilities.TryCatch("Switch view checked", () =>
        {
            // A null user context is treated as a logged-out user, so switching is skipped.
            if (_inMemoryDb.UserContextAppEntity == null)
            {
                //It means user logged out.
                _loggingManager.Error("User Context App Entity is null. So, ignoring.");
                // Ignore switching since user logged out.
                return;
            }

            _trackerInteractiveViewModel!.SwitchToOtherRepresentation();
        });
    }

    /// <summary>
    /// Occurred on logout requested.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnLogoutClicked(object sender, RoutedEventArgs e) => _trackerInteractiveViewModel.LogoutCommandHandler();

    /// <summary>
    /// Mirrors OnPlayStoreClicked with the App Store flag, and reuses the same log label.
    /// </summary>
    private void OnAppStoreClicked(object sender, PointerPressedEventArgs e)
    {
        Utilities.TryCatch("On Play store clicked...", () =>
        {
            if (_trackerInteractiveViewModel != null)
            {
                var userNotification = ApplicationUnityConfig.UnityContainer.Resolve<IUserNotificationViewModel>();
                if (userNotification is not { IsVisible: false }) return;
                _trackerInteractiveViewModel.IsAppStorePopupVisible = true;
            }
        });
    }

    /// <summary>
    /// This method will be called when current window get activated.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnWindowActivated(object sender, EventArgs e)
    {
        // The refresh runs only once server time is set. RefreshViewsAsync is started and not
        // awaited.
        Utilities.TryCatch("On Window Activated...", () =>
        {
            //To ignore refresh, when, configuration is not being available.
            if (_applicationDateTimeService.IsServerTimeSet) _dayActivitySummaryService.RefreshViewsAsync();
        });
    }

    /// <summary>
    /// Delegates to the view model inside Utilities.TryCatch.
    /// </summary>
    private void TryToTroubleShootSyncProblem(object? sender, PointerPressedEventArgs e)
    {
        Utilities.TryCatch("Try to Troubleshoot sync problem", () =>
        {
            _trackerInteractiveViewModel!.TryToTroubleShootSyncProblem();
        });
    }

    /// <summary>
    /// Runs the view model call on a new thread through the task wrapper, not on the UI thread.
    /// </summary>
    private void TryToTroubleShootNotStartedProblem(object? sender, PointerPressedEventArgs e)
    {
        _taskWrapper
            .ExecuteFunctionInNewThread(nameof(TryToTroubleShootNotStartedProblem),
                () =>
                {
                    _trackerInteractiveViewModel!.TryToTroubleShootNotWorkStartingProblem();
                });
    }

    /// <summary>
    /// Opens the grid's ContextMenu on a left-button press.
    /// </summary>
    private void ExitGrid_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Grid grid)
        {
            var contextMenu = grid.ContextMenu;
            if (contextMenu != null)
            {
                contextMenu.Open(grid); // Show the ContextMenu on left-click
            }
        }
    }

    /// <summary>
    /// The tray icon is hidden before it is disposed and then set to null, so later calls skip it.
    /// </summary>
    public void DisposeTrayIcon()
    {
        try
        {
            if (_notifyIcon != null)
            {
                _notifyIcon.IsVisible = false;
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }
        }
        catch (Exception e)
        {
            // Errors are logged, not rethrown.
            _loggingManager.Error("Error at DisposeTrayIcon", e);
        }
    }
}
