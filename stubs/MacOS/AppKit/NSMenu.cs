// Stand-in for Xamarin.Mac's AppKit.NSMenu and NSMenuItem, so the project's macOS code runs on Linux. Menus hold their
// items in memory; nothing is shown.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit;

public class NSMenu : NSObject
{
    private readonly List<NSMenuItem> _items = new List<NSMenuItem>();

    public IReadOnlyList<NSMenuItem> Items => _items.ToArray();

    public void AddItem(NSMenuItem newItem)
    {
        _items.Add(newItem);
    }
}

public class NSMenuItem : NSObject
{
    public NSMenuItem(string title, EventHandler handler)
    {
        Title = title;
        Activated += handler;
    }

    public string Title { get; set; }

    public event EventHandler Activated;
}
