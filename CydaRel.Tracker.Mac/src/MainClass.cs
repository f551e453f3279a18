/*
 * Starts the macOS app: AppKit is initialised first, then an AppDelegate is attached, then the
 * event loop runs.
 */
using System;

using AppKit;
using Foundation;

namespace CydaRel.Tracker.Mac
{
    static class MainClass
    {
        private static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.SharedApplication.Delegate = new AppDelegate();
            NSApplication.Main(args);
        }
    }
}
