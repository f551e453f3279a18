// Stand-in for Xamarin.Mac's Foundation.NSNotification and its event arguments, so the project's macOS code runs on
// Linux.
using System;

namespace Foundation;

public class NSNotification : NSObject
{
    public NSNotification(string name)
    {
        Name = name;
    }

    public string Name { get; }
}

public class NSNotificationEventArgs : EventArgs
{
    public NSNotificationEventArgs(NSNotification notification)
    {
        Notification = notification;
    }

    public NSNotification Notification { get; }
}
