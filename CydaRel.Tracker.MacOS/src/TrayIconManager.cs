/*
 * Puts a macOS status-bar icon on screen whose menu has one entry that shows and activates the
 * first Avalonia desktop window. Both public methods queue their work onto the main thread, and
 * they share _nSStatusItem: generation skips if it is set, and clearing removes the item and
 * resets it to null so a later call can create the icon again.
 */
using AppKit;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;

namespace CydaRel.Tracker.MacOS;

public class TrayIconManager
{
    private NSStatusItem _statusItem;
    private NSMenu _menu;
    private ITaskWrapper _taskWrapper;

    private bool _isInitialized;

    private NSStatusItem _nSStatusItem;

    public void GenerateTrayIcon()
    {
        //Get the status bar and create a new status item.
        NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
        {
            Utilities.TryCatch("Generating Tray icon...", () =>
            {
                // Guard against a second icon when GenerateTrayIcon runs more than once.
                if (_nSStatusItem != null)
                    return;
                var statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square);
                
                statusItem.Button.Image = NSImage.ImageNamed("cydarel.png");
                
                statusItem.SendActionOn(NSTouchPhase.Any);
                
                statusItem.Action = new ObjCRuntime.Selector("MenuAction:");

                NSMenu menu = new NSMenu();
                
                NSMenuItem openItem = new NSMenuItem("Open CydaRel", (sender, e) =>
                {
                    NSApplication.SharedApplication.InvokeOnMainThread(() =>
                    {
                        // Windows is null when the app lifetime is not the classic desktop kind,
                        // and then the menu entry does nothing.
                        var windows = (global::Avalonia.Application.Current
                                           .ApplicationLifetime as global::Avalonia.Controls.ApplicationLifetimes
                                           .IClassicDesktopStyleApplicationLifetime)
                            ?.Windows;
                        if (windows != null)
                        {
                            windows[0].Show();
                            windows[0].Activate();
                            global::Avalonia.Controls.ControlExtensions.BringIntoView(windows[0]);
                            if (windows[0].PlatformImpl != null)
                            {
                                windows[0].Activate();
                            }
                        }
                    });
                });
                menu.AddItem(openItem);
                
                statusItem.Menu = menu;
                statusItem.HighlightMode = true;
                // Stored only after the menu is attached, so the guard above and ClearTrayIcon see
                // a fully built item.
                _nSStatusItem = statusItem;
            });
        });
    }
    
    public void ClearTrayIcon()
    {
        // Queued like generation, so a clear requested after a generate runs after it.
        NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
        {
            if (_nSStatusItem != null)
            {
                NSStatusBar.SystemStatusBar.RemoveStatusItem(_nSStatusItem);
                // Reset so the next GenerateTrayIcon call builds a fresh item instead of returning
                // early.
                _nSStatusItem = null;
            }
        });
    }
}
