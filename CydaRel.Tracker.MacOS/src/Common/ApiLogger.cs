/*
 * Writes API log messages through a named log4net logger and removes dated API log files older
 * than a week from the configured log folder. Log is a gated pass-through controlled by IsEnabled.
 * DeleteOldLogFiles ignores that flag: it reads the folder from the config manager, checks that it
 * exists through the IO wrapper, then filters files by name suffix and date prefix. The sweep
 * reports its progress and failures to the logging manager, not to this logger.
 */
using System;
using System.Globalization;
using System.IO;
using CydaRel.Tracker.Core.Common;
using log4net;
using CydaRel.Tracker.Core.Common.ConfigManager;

namespace CydaRel.Tracker.MacOS.Common
{
    public class ApiLogger : IApiLogger
    {
        private readonly ILog _log = LogManager.GetLogger("ApiLogAppender");
        private readonly IIoWrapper _ioWrapper;
        private readonly IConfigManager _configManager;
        private readonly ILoggingManager _loggingManager;
        /// <summary>
        /// Checked on every Log call, so a change applies from the next message; it has no effect
        /// on DeleteOldLogFiles.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public ApiLogger(IIoWrapper ioWrapper, IConfigManager configManager, ILoggingManager loggingManager)
        {
            _ioWrapper = ioWrapper;
            _configManager = configManager;
            _loggingManager = loggingManager;
        }

        public void Log(string message)
        {
            if (IsEnabled)
            {
                _log.Info(message);
            }
        }

        public void DeleteOldLogFiles()
        {
            _loggingManager.Enter($"{nameof(DeleteOldLogFiles)}() at ApiLogger");

            try
            {
                string logEntriesPath = _configManager.LogFilePath;
                var invariantCulture = CultureInfo.InvariantCulture;

                if (_ioWrapper.DirectoryExists(logEntriesPath))
                {
                    var dir = new DirectoryInfo(logEntriesPath);
                    foreach (var fi in dir.GetFiles())
                    {
                        if (fi.Name.Contains("-ApiLog.log"))
                        {
                            _loggingManager.Info("Got file at ApiLogger with the name - " + fi.FullName);
                            // Expects the first eight characters to be a yyyyMMdd stamp. A shorter
                            // name or a prefix that is not a date throws, and the catch below then
                            // ends the sweep, so later files are not visited.
                            var fileTime = DateTime.ParseExact(fi.Name.Substring(0, 8), "yyyyMMdd", invariantCulture, DateTimeStyles.None);
                            if ((DateTime.Now - fileTime).TotalDays > 7)
                            {
                                _loggingManager.Info("Deleting Log file at ApiLogger with name - " + fi.Name); 
                                fi.Delete();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "DeleteOldLogFiles at ApiLogger");
            }

            _loggingManager.Exit($"{nameof(DeleteOldLogFiles)}() at ApiLogger");
        }
    }
}
