// Stand-in for Xamarin.Forms' macOS FormsApplicationDelegate (Xamarin.Forms.Platform.macOS), so the Xamarin.Forms Mac
// app (008) runs on Linux. At launch it orders the delegate's MainWindow front and starts the loaded Application;
// nothing is drawn.
using System;
using AppKit;
using Foundation;

namespace Xamarin.Forms.Platform.MacOS;

public abstract class FormsApplicationDelegate : NSApplicationDelegate
{
    private Application _application;

    /// <summary>The window the application's pages are shown in.</summary>
    public abstract NSWindow MainWindow { get; }

    protected void LoadApplication(Application application)
    {
        _application = application ?? throw new ArgumentNullException(nameof(application));
        Application.SetCurrentApplication(application);
    }

    public override void DidFinishLaunching(NSNotification notification)
    {
        if (MainWindow == null)
        {
            throw new InvalidOperationException("MainWindow must be set before base.DidFinishLaunching is called.");
        }

        if (_application == null)
        {
            throw new InvalidOperationException("LoadApplication must be called before base.DidFinishLaunching.");
        }

        MainWindow.MakeKeyAndOrderFront(NSApplication.SharedApplication);
        _application.SendStart();
    }
}
