using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CydaRel.Tracker.Avalonia.Helpers;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;
using Window = Avalonia.Controls.Window;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Platform;


namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    public partial class TrackerInteractiveControl : Window, ITrackerInteractiveControl, IDisposable
    {
        /// <summary>
        /// Shows or removes the locked mode. Locked mode runs only when enableFullScreen is set and
        /// the OS is macOS or Linux; every other case takes the restore branch, including when the
        /// flag is off on macOS or Linux.
        /// </summary>
        private async void ShowInternalOverlay(bool enableFullScreen)
        {
            if (enableFullScreen && OperatingSystem.IsMacOS())
            {
                try
                {
                    SetPresentationOptions(NSApplicationPresentationOptions.HideDock |
                                           NSApplicationPresentationOptions.HideMenuBar |
                                           NSApplicationPresentationOptions.DisableAppleMenu |
                                           NSApplicationPresentationOptions.DisableProcessSwitching |
                                           NSApplicationPresentationOptions.DisableForceQuit |
                                           NSApplicationPresentationOptions.DisableSessionTermination |
                                           NSApplicationPresentationOptions.DisableHideApplication);

                    WindowDragHelper.DisableDragMove(this);

                    var screens = Screens;
                    var primaryScreen = screens.Primary;
                    // With no primary screen, only the presentation options and drag lock stay
                    // applied. The Linux branch returns before changing anything.
                    if (primaryScreen != null)
                    {
                        WindowState = WindowState.Maximized;

                        CanResize = false;
                        Topmost = true;
                        ShowInTaskbar = true;
                        SizeToContent = SizeToContent.Manual;

                        // Gives the window state changes above time to take effect before the
                        // native level and fullscreen auxiliary mode are set.
                        await Task.Delay(100);

                        SetWindowLevel(this, 1001);
                        EnableFullscreenAuxMode(this);

                        var primaryBounds = primaryScreen.Bounds;
                        Position = primaryBounds.Position;

                        foreach (var screen in screens.All)
                        {
                            var overlay = new Window
                            {
                                WindowState = WindowState.FullScreen,
                                SystemDecorations = SystemDecorations.None,
                                CanResize = false,
                                Topmost = true,
                                ShowInTaskbar = false,
                                Background = Brushes.White,
                                WindowStartupLocation = WindowStartupLocation.Manual,
                                Position = screen.Bounds.Position,
                                Width = screen.Bounds.Width,
                                Height = screen.Bounds.Height
                            };
                            overlay.Show();

                            // Each overlay is shown and given the same delay before its native
                            // level is raised.
                            await Task.Delay(100);

                            EnableFullscreenAuxMode(overlay);
                            SetWindowLevel(overlay, NSScreenSaverWindowLevel);

                            _secondaryOverlays.Add(overlay);
                        }

                        Activate();
                        Focus();

                        // The level is set again after activation and focus, so the prompt keeps
                        // the level it was given before the overlays were created.
                        SetWindowLevel(this, 1001);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are only written to the console. The window may be left partly
                    // locked.
                    Console.WriteLine(ex);
                }
            }
            else if (enableFullScreen && OperatingSystem.IsLinux())
            {
                var screens = this.Screens;
                if (screens.Primary == null)
                    return;

                WindowDragHelper.DisableDragMove(this);

                // Finds the bounding box of all screens. For example, screens at (0,0) 1920x1080
                // and (1920,0) 1280x1024 give 0..3200 by 0..1080, so 3200x1080.
                var minX = int.MaxValue;
                var minY = int.MaxValue;
                var maxX = int.MinValue;
                var maxY = int.MinValue;
                foreach (var screen in screens.All)
                {
                    minX = Math.Min(minX, screen.Bounds.X);
                    minY = Math.Min(minY, screen.Bounds.Y);
                    maxX = Math.Max(maxX, screen.Bounds.X + screen.Bounds.Width);
                    maxY = Math.Max(maxY, screen.Bounds.Y + screen.Bounds.Height);
                }

                var totalWidth = maxX - minX;
                var totalHeight = maxY - minY;

                // Every overlay is sized to the whole bounding box but placed at its own screen's
                // origin.
                foreach (var screen in screens.All)
                {
                    var overlay = new Window
                    {
                        SystemDecorations = SystemDecorations.None,
                        CanResize = false,
                        Topmost = true,
                        ShowInTaskbar = false,
                        Background = Brushes.White,
                        WindowStartupLocation = WindowStartupLocation.Manual,
                        Position = screen.Bounds.Position,
                        Width = totalWidth,
                        Height = totalHeight
                    };

                    // Gets the native X11 window id and display through private fields of the
                    // platform window. If any field or value is missing, the overlay is still
                    // shown, but without the X11 fullscreen call.
                    if (overlay?.PlatformImpl != null)
                    {
                        var platformWindow = overlay.PlatformImpl;

                        var handleField = platformWindow.GetType().GetField("_handle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        if (handleField != null)
                        {
                            var handleValue = handleField.GetValue(platformWindow);
                            if (handleValue != null)
                            {
                                var xid = (ulong)(IntPtr)handleValue;
                                var xlib = new X11.XLibManager();
                                // The X11 helper is disposed in finally, so it is released even if
                                // the reflection lookups throw.
                                try
                                {
                                    var x11Field = platformWindow.GetType().GetField("_x11", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                                    var x11Context = x11Field?.GetValue(platformWindow);
                                    var displayProp = x11Context?.GetType().GetProperty("Display");
                                    var display = (IntPtr?)(displayProp?.GetValue(x11Context));
                                    if (display != null && display != IntPtr.Zero)
                                    {
                                        xlib.MakeOverlayFullscreen(display.Value, (X11.Window)xid);
                                    }
                                }
                                finally
                                {
                                    ((IDisposable)xlib).Dispose();
                                }
                            }
                        }
                    }

                    overlay.Show();

                    _secondaryOverlays.Add(overlay);
                }
            }
            else
            {
                try
                {
                    RestorePresentationOptions();

                    WindowDragHelper.EnableDragMove(this);

                    // Closes every overlay and clears the list, so the next locked call starts
                    // with no overlays left over.
                    foreach (var overlay in _secondaryOverlays)
                    {
                        overlay.Close();
                        (overlay as IDisposable)?.Dispose();
                    }

                    _secondaryOverlays.Clear();

                    CanResize = false;
                    // Puts back the content-sized, non-topmost window after the locked mode.
                    SizeToContent = SizeToContent.WidthAndHeight;

                    SetWindowLevel(this, NSNormalWindowLevel);
                    Topmost = false;

                    // Collects generations 0 and 1 without blocking, then waits for finalizers, so
                    // the closed overlays are finalized during this call.
                    GC.Collect(1, GCCollectionMode.Forced, blocking: false);
                    GC.WaitForPendingFinalizers();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }
        
        /// <summary>
        /// Bit flags that are combined with OR. Default (0) means no option is set.
        /// </summary>
        [Flags]
        public enum NSApplicationPresentationOptions : ulong
        {
            Default = 0,
            AutoHideDock = 1UL << 0,
            HideDock = 1UL << 1,
            AutoHideMenuBar = 1UL << 2,
            HideMenuBar = 1UL << 3,
            DisableAppleMenu = 1UL << 4,
            DisableProcessSwitching = 1UL << 5,
            DisableForceQuit = 1UL << 6,
            DisableSessionTermination = 1UL << 7,
            DisableHideApplication = 1UL << 8,
            DisableMenuBarTransparency = 1UL << 9,
            FullScreen = 1UL << 10,
            AutoHideToolbar = 1UL << 11,
            DisableCursorLocationAssistance = 1UL << 12
        }
    }
}
