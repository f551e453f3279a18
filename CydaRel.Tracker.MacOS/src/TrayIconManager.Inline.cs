/*
 * Puts a square menu-bar status item with an image and a one-entry menu into the macOS system
 * status bar, and removes it again. GenerateTrayIcon builds the item inside Utilities.TryCatch and
 * stores it in _nSStatusItem only after every setup step has succeeded. ClearTrayIcon reads that
 * field and removes the item on the main thread, so GenerateTrayIcon must run first or clearing
 * does nothing.
 */
using AppKit;
using ObjCRuntime;
using System;
using CydaRel.Tracker.Avalonia;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using Avalonia.Controls;
using Avalonia;
using CydaRel.Tracker.Avalonia.Views;
using Avalonia.Platform;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Platform;
using Foundation;

namespace CydaRel.Tracker.MacOS
{
    /// <summary>
    /// Owns one menu-bar status item; GenerateTrayIcon creates it and keeps it in _nSStatusItem,
    /// and ClearTrayIcon removes that same item.
    /// </summary>
    public class TrayIconManager
    {
        private NSStatusItem _statusItem;
        private NSMenu _menu;

        private ITaskWrapper _taskWrapper;

        private bool _isInitialized;
        private NSStatusItem _nSStatusItem;

        public void GenerateTrayIcon()
        {
            Utilities.TryCatch("Generating Tray icon...", () =>
            {
                // Square length makes the item as wide as the status bar is tall.
                var statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square);
                var button = (NSButton)statusItem.Button;
                button.Image = NSImage.ImageNamed("cydarel.png");

                statusItem.SendActionOn(NSTouchPhase.Any);
                statusItem.Action = new Selector("MenuAction:");

                var menu = new NSMenu();

                // The menu handler switches to the main thread before it touches any Avalonia
                // window.
                var cydarelMenuItem = new NSMenuItem("Open CydaRel", delegate { NSApplication.SharedApplication.InvokeOnMainThread(delegate {
                    // If the lifetime is not a classic desktop lifetime, windows is null and the
                    // null-conditional calls below skip every step.
                    var windows = (global::Avalonia.Application.Current.ApplicationLifetime as global::Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.Windows;
                    windows?[0].Show();
                    windows?[0].Activate();
                    windows?[0].BringIntoView();
                    if (windows?[0].PlatformImpl != null)
                    {
                        windows[0].Activate();
                    }
                }
                );});

                menu.AddItem(cydarelMenuItem);

                statusItem.Menu = menu;
                statusItem.HighlightMode = true;
                // Kept so ClearTrayIcon can remove the item; it stays null if creation threw.
                _nSStatusItem = statusItem;
            });
        }

        public void ClearTrayIcon()
        {
            // Nothing was stored if generation never ran or threw, so there is nothing to remove.
            if (_nSStatusItem != null)
            {
                NSApplication.SharedApplication.InvokeOnMainThread(delegate {
                    NSStatusBar.SystemStatusBar.RemoveStatusItem(_nSStatusItem);
                });
            }
        }
    }
}
