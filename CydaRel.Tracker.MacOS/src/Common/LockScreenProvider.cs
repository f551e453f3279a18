/*
 * Treats the macOS login window as the lock screen, matching it by application name, and locates
 * the lock-screen image beside the application's files.
 */
using System;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.Common;

namespace CydaRel.Tracker.MacOS.Common
{
    public class LockScreenProvider : ILockScreenProvider
    {
        public LockScreenProvider(IIoWrapper ioWrapper)
        {
            _ioWrapper = ioWrapper;
        }

        public string LockScreenTitle => "loginwindow.app";

        private readonly IIoWrapper _ioWrapper;

        public bool IsLockScreenOpened(string applicationName)
        {
            // Lowercasing both sides makes the match ignore case; a null name throws.
            return applicationName.ToLower() == LockScreenTitle.ToLower();
        }

        public string GetLockScreenImagePath()
        {
            // This is the application's base folder, so the path does not depend on the
            // process's working directory.
            var assemblyDir = AppDomain.CurrentDomain.BaseDirectory;
            // Only builds the path; it does not check that the image exists.
            return _ioWrapper.PathCombine(assemblyDir, "lockscreen.jpg");
        }
    }
}
