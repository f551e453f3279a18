using System;
using System.IO;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.Core.MaintenanceComponent
{
    /// <summary>
    /// The tracker runs in silent mode when it was installed by the silent installer, which leaves
    /// its marker file (AppConstants.SilentInstallerFileName) in the program's folder.
    /// </summary>
    public class SilentModeHelper : ISilentModeHelper
    {
        private readonly ILoggingManager _loggingManager;

        public SilentModeHelper(ILoggingManager loggingManager)
        {
            _loggingManager = loggingManager;
        }

        public bool IsTheApplicationRunningInSilentMode(bool logTheCheck = true)
        {
            var isSilent = File.Exists(Path.Combine(AppContext.BaseDirectory, AppConstants.SilentInstallerFileName));
            if (logTheCheck)
            {
                _loggingManager.Info($"Running in {(isSilent ? "silent" : "interactive")} mode.");
            }
            return isSilent;
        }
    }
}
