using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AppKit;
using CydaRel.Tracker.Core.ActivityComponent.ApplicationEventArgs;
using CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces;

namespace CydaRel.Tracker.MacOS.Common
{
    /// <summary>
    /// The application the user works in: on macOS AppKit's frontmost application, elsewhere the X server's focused
    /// window (or the nearest parent with a WM_CLASS) on the display the window runs on. With the process id, the name is
    /// that of the process the window's _NET_WM_PID names; without it, or where no such process is found, the window's
    /// class (WM_CLASS), else its title. A null name when neither answers (no display, library missing, nothing focused).
    /// </summary>
    public class ProcessUsageTracker : IProcessUsageTracker
    {
        private const string LibX11 = "libX11.so.6";
        private const ulong XaCardinal = 6;
        private readonly object _displayLock = new object();
        private IntPtr _display;

        public Task<ProcessChangeAccessArgs> GetActiveWindowDetails()
        {
            return Task.FromResult(new ProcessChangeAccessArgs { ApplicationName = GetActiveApplicationName(true) });
        }

        public Task<ProcessChangeAccessArgs> GetActiveWindowDetailsWithoutPId()
        {
            return Task.FromResult(new ProcessChangeAccessArgs { ApplicationName = GetActiveApplicationName(false) });
        }

        private string GetActiveApplicationName(bool withProcessId)
        {
            try
            {
                if (OperatingSystem.IsMacOS())
                {
                    return NSWorkspace.SharedWorkspace.FrontmostApplication?.LocalizedName;
                }

                lock (_displayLock)
                {
                    if (_display == IntPtr.Zero)
                    {
                        _display = XOpenDisplay(null);
                    }

                    if (_display == IntPtr.Zero)
                    {
                        return null;
                    }

                    XGetInputFocus(_display, out var window, out _);
                    var root = XDefaultRootWindow(_display);
                    // 0 is None and 1 PointerRoot: no window has the focus.
                    while (window > 1 && window != root)
                    {
                        if (XGetClassHint(_display, window, out var classHint) != 0)
                        {
                            var className = Marshal.PtrToStringAnsi(classHint.ResClass);
                            XFree(classHint.ResName);
                            XFree(classHint.ResClass);
                            var processName = withProcessId ? GetProcessName(window) : null;
                            if (!string.IsNullOrEmpty(processName) || !string.IsNullOrEmpty(className))
                            {
                                return string.IsNullOrEmpty(processName) ? className : processName;
                            }
                        }

                        if (XFetchName(_display, window, out var title) != 0)
                        {
                            var name = Marshal.PtrToStringAnsi(title);
                            XFree(title);
                            return name;
                        }

                        if (XQueryTree(_display, window, out _, out var parent, out var children, out _) == 0)
                        {
                            return null;
                        }

                        XFree(children);
                        window = parent;
                    }

                    return null;
                }
            }
            catch (Exception)
            {
                // DllNotFoundException or EntryPointNotFoundException: the active application is unknown.
                return null;
            }
        }

        /// <summary>
        /// The name of the process the window's _NET_WM_PID names, or null.
        /// </summary>
        private string GetProcessName(ulong window)
        {
            var atom = XInternAtom(_display, "_NET_WM_PID", true);
            if (atom == 0 || XGetWindowProperty(_display, window, atom, 0, 1, false, XaCardinal, out _, out _, out var count, out _, out var data) != 0)
            {
                return null;
            }

            try
            {
                return count == 0 ? null : Process.GetProcessById((int)Marshal.ReadInt64(data)).ProcessName;
            }
            catch (ArgumentException)
            {
                // No such process on this machine (gone, or the window comes from another host).
                return null;
            }
            finally
            {
                XFree(data);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct XClassHint
        {
            public IntPtr ResName;
            public IntPtr ResClass;
        }

        [DllImport(LibX11)]
        private static extern IntPtr XOpenDisplay(string displayName);

        [DllImport(LibX11)]
        private static extern ulong XDefaultRootWindow(IntPtr display);

        [DllImport(LibX11)]
        private static extern int XGetInputFocus(IntPtr display, out ulong focus, out int revertTo);

        [DllImport(LibX11)]
        private static extern int XGetClassHint(IntPtr display, ulong window, out XClassHint classHint);

        [DllImport(LibX11)]
        private static extern int XFetchName(IntPtr display, ulong window, out IntPtr name);

        [DllImport(LibX11)]
        private static extern int XQueryTree(IntPtr display, ulong window, out ulong root, out ulong parent, out IntPtr children, out uint count);

        [DllImport(LibX11)]
        private static extern ulong XInternAtom(IntPtr display, string atomName, bool onlyIfExists);

        [DllImport(LibX11)]
        private static extern int XGetWindowProperty(IntPtr display, ulong window, ulong property, long offset, long length, bool delete,
            ulong requestedType, out ulong actualType, out int actualFormat, out ulong count, out ulong bytesAfter, out IntPtr data);

        [DllImport(LibX11)]
        private static extern int XFree(IntPtr data);
    }
}
