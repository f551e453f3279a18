// Stand-in for Xamarin.Mac's AppKit.NSWindow, the window a FormsApplicationDelegate names as MainWindow, so the
// project's macOS code runs on Linux. It records its title and whether it was ordered front; nothing is drawn.
using Foundation;

namespace AppKit;

public class NSWindow : NSObject
{
    public string Title { get; set; }

    public bool IsVisible { get; private set; }

    public void MakeKeyAndOrderFront(NSObject sender)
    {
        IsVisible = true;
    }
}
