// Stand-in for Xamarin.Mac's AppKit.NSWorkspace and NSRunningApplication, so the project's macOS code runs on Linux.
// Notification observers are held in memory; Linux posts no wake or launch notifications to them. An application
// bundle identifier is looked up as a desktop entry (<id>.desktop, as Flatpak names them) in the XDG data folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundation;

namespace AppKit;

public class NSWorkspace : NSObject
{
    public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

    /// <summary>Null: Linux has no AppKit frontmost application (003 asks the X server there).</summary>
    public NSRunningApplication FrontmostApplication => null;

    /// <summary>The desktop entry of the application with that identifier, or null when none is installed.</summary>
    public NSUrl UrlForApplication(string bundleIdentifier)
    {
        var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        if (string.IsNullOrEmpty(dataHome))
        {
            dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
        }

        var dataDirs = Environment.GetEnvironmentVariable("XDG_DATA_DIRS");
        if (string.IsNullOrEmpty(dataDirs))
        {
            dataDirs = "/usr/local/share:/usr/share";
        }

        var path = new[] { dataHome }.Concat(dataDirs.Split(':', StringSplitOptions.RemoveEmptyEntries))
            .Select(folder => Path.Combine(folder, "applications", bundleIdentifier + ".desktop"))
            .FirstOrDefault(File.Exists);
        return path == null ? null : new NSUrl(path);
    }

    public static class Notifications
    {
        private static readonly List<Delegate> Handlers = new List<Delegate>();

        /// <summary>The handlers registered by the Observe methods.</summary>
        public static IReadOnlyList<Delegate> Observers
        {
            get
            {
                lock (Handlers)
                {
                    return Handlers.ToArray();
                }
            }
        }

        public static NSObject ObserveDidWake(EventHandler<NSNotificationEventArgs> handler)
        {
            return Add(handler);
        }

        public static NSObject ObserveDidLaunchApplication(EventHandler<NSWorkspaceApplicationEventArgs> handler)
        {
            return Add(handler);
        }

        private static NSObject Add(Delegate handler)
        {
            lock (Handlers)
            {
                Handlers.Add(handler);
            }

            return new NSObject();
        }
    }
}

public class NSRunningApplication : NSObject
{
    public NSRunningApplication(string bundleIdentifier)
    {
        BundleIdentifier = bundleIdentifier;
    }

    public string BundleIdentifier { get; }

    public string LocalizedName { get; }
}

public class NSWorkspaceApplicationEventArgs : NSNotificationEventArgs
{
    public NSWorkspaceApplicationEventArgs(NSNotification notification, NSRunningApplication application)
        : base(notification)
    {
        Application = application;
    }

    public NSRunningApplication Application { get; }
}
