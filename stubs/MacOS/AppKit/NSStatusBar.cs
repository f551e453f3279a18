// Stand-in for Xamarin.Mac's AppKit status bar types (NSStatusBar, NSStatusItem, NSButton), so the project's macOS
// code runs on Linux. The system status bar holds its items in memory; nothing is drawn.
using System.Collections.Generic;
using Foundation;
using ObjCRuntime;

namespace AppKit;

public enum NSStatusItemLength
{
    Square
}

public enum NSTouchPhase
{
    Any
}

public class NSStatusBar : NSObject
{
    private readonly List<NSStatusItem> _items = new List<NSStatusItem>();

    public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar();

    public IReadOnlyList<NSStatusItem> Items
    {
        get
        {
            lock (_items)
            {
                return _items.ToArray();
            }
        }
    }

    public NSStatusItem CreateStatusItem(NSStatusItemLength length)
    {
        var item = new NSStatusItem(length);
        lock (_items)
        {
            _items.Add(item);
        }

        return item;
    }

    public void RemoveStatusItem(NSStatusItem item)
    {
        lock (_items)
        {
            _items.Remove(item);
        }
    }
}

public class NSStatusItem : NSObject
{
    internal NSStatusItem(NSStatusItemLength length)
    {
        Length = length;
    }

    public NSStatusItemLength Length { get; }

    public NSButton Button { get; } = new NSButton();

    public Selector Action { get; set; }

    public NSMenu Menu { get; set; }

    public bool HighlightMode { get; set; }

    /// <summary>The phases SendActionOn asked the item to send its action on.</summary>
    public NSTouchPhase? SendsActionOn { get; private set; }

    public void SendActionOn(NSTouchPhase phase)
    {
        SendsActionOn = phase;
    }
}

public class NSButton : NSObject
{
    public NSImage Image { get; set; }
}
