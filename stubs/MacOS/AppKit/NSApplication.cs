// Stand-in for Xamarin.Mac's AppKit.NSApplication, so the project's macOS code runs on Linux. Main runs the delegate's
// launch on the main thread and returns once Terminate is called; Hide, Unhide and activation only record the state.
using System.Threading;
using Foundation;

namespace AppKit;

public class NSApplication : NSObject
{
    private static readonly object InitLock = new object();
    private static NSApplication _sharedApplication;

    private readonly ManualResetEventSlim _terminated = new ManualResetEventSlim();

    private NSApplication()
    {
    }

    public static NSApplication SharedApplication
    {
        get
        {
            Init();
            return _sharedApplication;
        }
    }

    public NSApplicationDelegate Delegate { get; set; }

    public bool Hidden { get; private set; }

    public bool Active { get; private set; }

    public bool AccessibilityFrontmost { get; set; }

    public static void Init()
    {
        lock (InitLock)
        {
            _sharedApplication ??= new NSApplication();
        }
    }

    /// <summary>Runs WillFinishLaunching and DidFinishLaunching of the delegate on the main thread, then waits
    /// until Terminate is called.</summary>
    public static void Main(string[] args)
    {
        var application = SharedApplication;
        application._terminated.Reset();
        application.InvokeOnMainThread(() =>
        {
            application.Delegate?.WillFinishLaunching(new NSNotification("NSApplicationWillFinishLaunchingNotification"));
            application.Delegate?.DidFinishLaunching(new NSNotification("NSApplicationDidFinishLaunchingNotification"));
        });
        application._terminated.Wait();
    }

    /// <summary>Tells the delegate the application ends and lets Main return.</summary>
    public void Terminate(NSObject sender)
    {
        if (_terminated.IsSet)
        {
            return;
        }

        Delegate?.WillTerminate(new NSNotification("NSApplicationWillTerminateNotification"));
        _terminated.Set();
    }

    public void Hide(NSObject sender)
    {
        Hidden = true;
        Active = false;
    }

    public void Unhide(NSObject sender)
    {
        Hidden = false;
    }

    public void ActivateIgnoringOtherApps(bool flag)
    {
        Hidden = false;
        Active = true;
    }
}

public abstract class NSApplicationDelegate : NSObject
{
    public virtual void WillFinishLaunching(NSNotification notification)
    {
    }

    public virtual void DidFinishLaunching(NSNotification notification)
    {
    }

    public virtual void WillTerminate(NSNotification notification)
    {
    }
}
