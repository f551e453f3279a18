using System;
using System.Runtime.InteropServices;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;

namespace CydaRel.Tracker.MacOS.Common
{
    /// <summary>
    /// The last keyboard or mouse input as the system reports it: on macOS from CoreGraphics' event source, elsewhere
    /// from the X server's screen-saver extension (libXss) on the display the window runs on. Null when neither
    /// answers (no display, library missing).
    /// </summary>
    public class InactivityInputProvider : IInactivityInputProvider
    {
        private const string LibX11 = "libX11.so.6";
        private const string LibXss = "libXss.so.1";
        private const uint AnyInputEventType = uint.MaxValue;
        private readonly object _displayLock = new object();
        private IntPtr _display;

        public uint? GetLastInputTick()
        {
            try
            {
                if (OperatingSystem.IsMacOS())
                {
                    return unchecked((uint)Environment.TickCount - (uint)(CGEventSourceSecondsSinceLastEventType(0, AnyInputEventType) * 1000));
                }

                lock (_displayLock)
                {
                    if (_display == IntPtr.Zero)
                    {
                        _display = XOpenDisplay(null);
                    }

                    if (_display == IntPtr.Zero || XScreenSaverQueryInfo(_display, XDefaultRootWindow(_display), out var info) == 0)
                    {
                        return null;
                    }

                    return unchecked((uint)Environment.TickCount - (uint)info.Idle);
                }
            }
            catch (Exception)
            {
                // DllNotFoundException or EntryPointNotFoundException: the idle time is unknown.
                return null;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct XScreenSaverInfo
        {
            public ulong Window;
            public int State;
            public int Kind;
            public ulong TilOrSince;
            public ulong Idle;
            public ulong EventMask;
        }

        [DllImport(LibX11)]
        private static extern IntPtr XOpenDisplay(string displayName);

        [DllImport(LibX11)]
        private static extern ulong XDefaultRootWindow(IntPtr display);

        [DllImport(LibXss)]
        private static extern int XScreenSaverQueryInfo(IntPtr display, ulong drawable, out XScreenSaverInfo info);

        [DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics")]
        private static extern double CGEventSourceSecondsSinceLastEventType(int stateId, uint eventType);
    }
}
