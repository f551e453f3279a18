/*
 * Records key-action messages through a named log4net logger and removes key-action log files
 * whose yyyyMMdd name prefix is more than seven days old. Log forwards only while IsEnabled is
 * true. The cleanup ignores that flag, takes the folder from the config manager, and reports each
 * found and deleted file, plus any exception, to the logging manager.
 */
using System;
using System.Globalization;
using System.IO;
using CydaRel.Tracker.Core.Common;
using log4net;
using CydaRel.Tracker.Core.Common.ConfigManager;

namespace CydaRel.Tracker.MacOS.Common
{
    public class KeyActionsLogger : IKeyActionsLogger
    {
        private readonly ILog _log = LogManager.GetLogger("KeyActionsAppender");
        private readonly IIoWrapper _ioWrapper;
        private readonly ILoggingManager _loggingManager;
        private readonly IConfigManager _configManager;
        public bool IsEnabled { get; set; } = true;

        public KeyActionsLogger(IIoWrapper ioWrapper, ILoggingManager loggingManager, IConfigManager configManager)
        {
            _ioWrapper = ioWrapper;
            _loggingManager = loggingManager;
            _configManager = configManager;
        }

        public void DeleteOldLogFiles()
        {
            _loggingManager.Enter($"{nameof(DeleteOldLogFiles)}() at KeyActionsLogger");
            try
            {
                string logEntriesPath = _configManager.LogFilePath;
                var invariantCulture = CultureInfo.InvariantCulture;

                if (_ioWrapper.DirectoryExists(logEntriesPath))
                {
                    var dir = new DirectoryInfo(logEntriesPath);
                    foreach (var fi in dir.GetFiles())
                    {
                        // Contains matches the suffix anywhere in the name, so copies with extra
                        // text after it are swept too.
                        if (fi.Name.Contains("-KeyActions.log"))
                        {
                            _loggingManager.Info("Got file at KeyActionsLogger with the name - " + fi.FullName);
                            var fileTime = DateTime.ParseExact(fi.Name.Substring(0, 8), "yyyyMMdd", invariantCulture, DateTimeStyles.None);
                            // fileTime is midnight of the stamped day, while Now includes the time
                            // of day. A file stamped seven calendar days ago is therefore 7.x days
                            // old and is deleted, and one stamped six days ago (6.x days) is kept.
                            if ((DateTime.Now - fileTime).TotalDays > 7)
                            {
                                _loggingManager.Info("Deleting Log file at KeyActionsLogger with name - " + fi.Name);
                                fi.Delete();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "DeleteOldLogFiles at KeyActionsLogger");
            }

            _loggingManager.Exit($"{nameof(DeleteOldLogFiles)}() at KeyActionsLogger");
        }

        public void Log(string message)
        {
            if (IsEnabled)
            {
                _log.Info(message);
            }
        }
    }
}
