// Stand-in for the X11 helper library's X11.XLibManager, as the Avalonia views (002) call it: a small wrapper over
// libX11.so.6 that raises windows and sets EWMH window properties (_NET_ACTIVE_WINDOW, _NET_WM_USER_TIME,
// _NET_WM_STATE_FULLSCREEN) with real Xlib calls. It opens its own display connection, closed by Dispose.
using System;
using System.Runtime.InteropServices;

namespace X11;

public class XLibManager : IDisposable
{
    private const string LibX11 = "libX11.so.6";

    private const int ClientMessage = 33;
    private const ulong XaCardinal = 6;
    private const ulong XaAtom = 4;
    private const int PropModeReplace = 0;
    private const int PropModeAppend = 2;
    private const long SubstructureNotifyMask = 1L << 19;
    private const long SubstructureRedirectMask = 1L << 20;
    private const int NetWmStateAdd = 1;
    // Source indication 2 (a pager, i.e. a user request): window managers apply no focus-stealing prevention to it.
    private const int SourcePager = 2;
    private const int SourceApplication = 1;

    private IntPtr _display;

    public XLibManager()
    {
        _display = XOpenDisplay(IntPtr.Zero);
        if (_display == IntPtr.Zero)
        {
            throw new InvalidOperationException("Cannot open the X display named by DISPLAY.");
        }
    }

    /// <summary>Raises the window and asks the window manager to make it the active window.</summary>
    public void RaiseWindow(Window window)
    {
        SendToRoot(_display, window, "_NET_ACTIVE_WINDOW", SourcePager, 0, 0, 0);
        XRaiseWindow(_display, window.Id);
        XFlush(_display);
    }

    /// <summary>Sets the window's _NET_WM_USER_TIME (the time of the last user activity in it; 0 keeps it from
    /// taking focus when mapped).</summary>
    public void SetUserTime(IntPtr display, Window window, uint time)
    {
        XChangeProperty(display, window.Id, XInternAtom(display, "_NET_WM_USER_TIME", false), XaCardinal, 32, PropModeReplace,
            new nint[] { (nint)time }, 1);
        XFlush(display);
    }

    /// <summary>Puts the window in the fullscreen state: in its _NET_WM_STATE before it is mapped, and by a request
    /// to the window manager once it is.</summary>
    public void MakeOverlayFullscreen(IntPtr display, Window window)
    {
        var fullscreen = XInternAtom(display, "_NET_WM_STATE_FULLSCREEN", false);
        XChangeProperty(display, window.Id, XInternAtom(display, "_NET_WM_STATE", false), XaAtom, 32, PropModeAppend,
            new nint[] { (nint)fullscreen }, 1);
        SendToRoot(display, window, "_NET_WM_STATE", NetWmStateAdd, (nint)fullscreen, 0, SourceApplication);
        XFlush(display);
    }

    public void Dispose()
    {
        if (_display != IntPtr.Zero)
        {
            XCloseDisplay(_display);
            _display = IntPtr.Zero;
        }
    }

    /// <summary>Sends an EWMH client message about the window to the root window, where the window manager reads it.</summary>
    private static void SendToRoot(IntPtr display, Window window, string messageType, nint l0, nint l1, nint l2, nint l3)
    {
        var message = new XClientMessageEvent
        {
            Type = ClientMessage,
            SendEvent = 1,
            Display = display,
            Window = window.Id,
            MessageType = XInternAtom(display, messageType, false),
            Format = 32,
            L0 = l0,
            L1 = l1,
            L2 = l2,
            L3 = l3
        };
        XSendEvent(display, XDefaultRootWindow(display), false, (nint)(SubstructureRedirectMask | SubstructureNotifyMask), ref message);
    }

    // XClientMessageEvent on LP64, padded to the size of the XEvent union (24 longs).
    [StructLayout(LayoutKind.Sequential, Size = 192)]
    private struct XClientMessageEvent
    {
        public int Type;
        public nint Serial;
        public int SendEvent;
        public IntPtr Display;
        public ulong Window;
        public ulong MessageType;
        public int Format;
        public nint L0;
        public nint L1;
        public nint L2;
        public nint L3;
        public nint L4;
    }

    [DllImport(LibX11)]
    private static extern IntPtr XOpenDisplay(IntPtr displayName);

    [DllImport(LibX11)]
    private static extern int XCloseDisplay(IntPtr display);

    [DllImport(LibX11)]
    private static extern ulong XInternAtom(IntPtr display, string atomName, [MarshalAs(UnmanagedType.Bool)] bool onlyIfExists);

    [DllImport(LibX11)]
    private static extern ulong XDefaultRootWindow(IntPtr display);

    [DllImport(LibX11)]
    private static extern int XRaiseWindow(IntPtr display, ulong window);

    [DllImport(LibX11)]
    private static extern int XFlush(IntPtr display);

    [DllImport(LibX11)]
    private static extern int XChangeProperty(IntPtr display, ulong window, ulong property, ulong type, int format, int mode,
        nint[] data, int elementCount);

    [DllImport(LibX11)]
    private static extern int XSendEvent(IntPtr display, ulong window, [MarshalAs(UnmanagedType.Bool)] bool propagate,
        nint eventMask, ref XClientMessageEvent eventSend);
}
