/*
 * Writes timestamped log lines for the macOS tracker by appending them to one file named by
 * configuration, and decides whether each level is written from the log level in the in-memory
 * database settings. Each public level method formats a line and hands it to LogContent, which
 * makes sure the log directory exists and then appends; failed writes go to the console instead of
 * being thrown. The Error overloads chain together: the exception-based ones turn the exception
 * and its inner exceptions into text, then pass it through the string overload, which applies the
 * error-level check. DeleteOldLogFiles prunes dated log files older than seven days from the same
 * directory.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Foundation;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;
using Unity;

namespace CydaRel.Tracker.Mac.Forms.Common
{
    public class MacLoggingManager : ILoggingManager
    {
        /// <summary>
        /// Supplies LogFilePath, the directory ensured before each write, and LogFileFullPath, the
        /// file each line is appended to.
        /// </summary>
        private readonly IConfigManager _configManager;
        /// <summary>
        /// Directory checks, directory creation and file appends all go through this wrapper rather
        /// than System.IO directly.
        /// </summary>
        private readonly IIoWrapper _ioWrapper;
        
        public MacLoggingManager(IConfigManager configManager, IIoWrapper ioWrapper)
        {
            _configManager = configManager;
            _ioWrapper = ioWrapper;
        }

        public void Initialize(IConfigManager configManager)
        {
            // Goes through Info, so this line is written only when the info level allows it.
            Info("Logger initialized.");
        }

        public void FlushLog()
        {
        }

        public void Debug(string message, string methodName = null, string fileName = null)
        {
        }

        public void Enter(string methodName, string fileName = null)
        {
            // The method name is folded into the message text rather than passed as Info's
            // methodName, so no " Method:" suffix is added; for example Enter("Load") logs "Enter
            // Load".
            Info("Enter " + methodName, null, fileName);
        }

        public void Exit(string methodName, string fileName = null)
        {
            Info("Exit " + methodName, null, fileName);
        }

        public void Info(Func<string> messageFunc)
        {
            // The delegate runs before Info checks the level, so its message is built even when
            // info logging is off.
            Info(messageFunc());
        }

        public void Debug(Func<string> messageFunc)
        {
            Debug(messageFunc());
        }

        public void Info(string message, string methodName = null, string fileName = null)
        {
            if (IsInfoLogEnabled())
            {
                // For thread 5 and message "Sync" the written line is "<time> INFO : (LT:<time>)
                // [5]  Sync" plus any Method and File suffixes; the time appears twice because it
                // is prefixed again when the line is passed to LogContent.
                var messageContent = $"(LT:{DateTime.Now.ToLocalTime()})";
                messageContent += $" [{Thread.CurrentThread.ManagedThreadId}] ";
                messageContent += " " + message;
                // Null, empty or whitespace-only method and file names are left out rather than
                // written as empty labels.
                if (!string.IsNullOrWhiteSpace(methodName))
                {
                    messageContent += " Method: " + methodName;
                }

                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    messageContent += " File: " + fileName;
                }

                LogContent(DateTime.Now.ToLocalTime() + " INFO : " + messageContent);
            }
        }

        public void Warn(string message)
        {
            // Warn lines carry only the timestamp and the message, with no thread id or method
            // details.
            if (IsWarnLogEnabled()) LogContent(DateTime.Now.ToLocalTime() + " Warn : " + message);
        }

        public void Error(string message, string methodName = null, string fileName = null)
        {
            try
            {
                // new StackTrace() captures the current call stack, so the logged trace shows
                // where this overload was called from.
                var exception = DateTime.Now.ToLocalTime() + " Error " + message + Environment.NewLine + new StackTrace();

                // This overload writes without consulting IsErrorLogEnabled, unlike Error(string).
                LogContent(DateTime.Now.ToLocalTime() + " Error : " + exception);
            }
            catch (Exception ex)
            {
                // If formatting or writing throws, the exception goes to the Exception overload,
                // whose own catch ends at the console, so the chain does not loop.
                Error(ex);
            }
        }

        public void Error(string exceptionMessage)
        {
            try
            {
                // Lines reach the file when the level is DEBUG, INFO, ALL, WARN or ERROR, or when
                // no database is resolved.
                if (IsErrorLogEnabled())
                    LogContent(DateTime.Now.ToLocalTime() + " Error : " + exceptionMessage);
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void Error(string message, Exception exception)
        {
            // The exception and each inner exception are appended in order, each as its message
            // followed by its stack trace; the result passes through Error(string), so the
            // error-level check applies.
            var exceptionString = new StringBuilder();
            ConvertExceptionToString(exception, exceptionString);
            Error(DateTime.Now.ToLocalTime() + " Error: " + Environment.NewLine + exceptionString);
        }

        public void Error(Exception exception, string methodName = null, string fileName = null)
        {
            try
            {
                // Null exceptions, and exceptions whose own message contains one of these four
                // case-sensitive substrings, are dropped silently; inner exception messages are
                // not checked here.
                if (exception == null) return;
                if (exception.Message.Contains("A task was canceled.")) return;
                if (exception.Message.Contains("database is locked")) return;
                if (exception.Message.Contains("An error occurred while sending the request")) return;
                if (exception.Message.Contains("Error while copying content to a stream")) return;

                var exceptionString = new StringBuilder();

                // The header prints methodName and fileName even when they are null, in which case
                // they appear as empty text.
                exceptionString.AppendLine($"exception occured Date: {DateTime.Now.ToLocalTime()}" + " Error at: " + methodName + " fileName: " + fileName);
                ConvertExceptionToString(exception, exceptionString);
                // Routed through Error(string) so the error-level check applies; methodName and
                // fileName appear again in this prefix.
                Error(DateTime.Now.ToLocalTime() + " Error: " + methodName + " " + fileName + Environment.NewLine + exceptionString);
            }
            catch (Exception ex)
            {
                // Failures here go to the console instead of back into Error, which is where the
                // chain of Error calls stops.
                Console.WriteLine(ex);
            }
        }

        public void SetCustomProperty(string userid, string toString)
        {
        }

        public void ChangeLogLevel(Core.InMemoryDatabase.Enums.LogLevel logLevelEnum)
        {

        }

        public void SetElasticLogLevel(Core.InMemoryDatabase.Enums.LogLevel elasticLogLevelEnum)
        {

        }

        #region private method

        private void LogContent(string messageContent)
        {
            try
            {
                // The directory is ensured on every write, so the append has a folder to write
                // into even if the folder was removed after the last call.
                CreateDirectoryRecursively(_configManager.LogFilePath);
                _ioWrapper.FileAppendAllText(_configManager.LogFileFullPath, messageContent + Environment.NewLine);
            }
            catch (Exception exception)
            {
                // Logging never throws to callers; a failed write shows up only on the console.
                Console.WriteLine(exception);
            }
        }

        public void DeleteOldLogFiles()
        {
            Enter("DeleteOldLogFiles()");
            try
            {
                // The lowercased bundle name decides installer mode; in that mode the app's own
                // log files are removed, and the installer's log name is the one pruned by age.
                var isInstaller = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleName").ToString().ToLower().Contains(AppConstants.SilentInstallerFileName);
                var appFileName = "CydaRel";
                if (isInstaller) appFileName = AppConstants.SilentInstallerFileName;
                var logDirectory = new DirectoryInfo(_configManager.LogFilePath);
                if (logDirectory.Exists)
                {
                    var ci = CultureInfo.InvariantCulture;
                    foreach (var file in logDirectory.GetFiles())
                    {
                        // In installer mode, every file whose name contains "CydaRel.log" is
                        // deleted regardless of its date.
                        if (file.Name.Contains("CydaRel.log") && isInstaller) file.Delete();
                        // Files not named after the current app's log are skipped, so unrelated
                        // files in the directory are left in place.
                        if (!file.Name.Contains(appFileName + ".log")) continue;
                        Info("Got file with the name - " + file.FullName);
                        // The first eight characters of the name must form a yyyyMMdd date; a name
                        // that does not parse throws, which ends the loop and is logged through
                        // Error.
                        var logFileDateTime = DateTime.ParseExact(file.Name.Substring(0, 8), "yyyyMMdd", ci);
                        // The parsed date is at midnight, so a file dated seven days before today
                        // has already passed 7 days unless it is exactly midnight and is deleted,
                        // while one dated six days before is kept.
                        if ((DateTime.Now - logFileDateTime).TotalDays <= 7)
                            continue;

                        Info("Deleting Log file with name - " + file.Name);
                        file.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex, "DeleteOldLogFiles", "Log");
            }

            Exit("DeleteOldLogFiles()");
        }

        /// <summary>
        /// Failures are written to the console rather than thrown, so a file append can still be
        /// attempted after creation fails.
        /// </summary>
        private void CreateDirectoryRecursively(string path)
        {
            try
            {
                // Returns early when the directory exists, so creation is only attempted on the
                // first write or after the directory has been removed.
                if (_ioWrapper.DirectoryExists(path)) return;
                _ioWrapper.DirectoryCreateDirectory(path);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void ConvertExceptionToString(Exception exception, StringBuilder exceptionString)
        {
            // Recursion follows InnerException until it is null, so each nested exception adds its
            // own message and trace pair.
            exceptionString.AppendLine(exception.Message);
            exceptionString.AppendLine(exception.StackTrace);
            if (exception.InnerException != null)
            {
                ConvertExceptionToString(exception.InnerException, exceptionString);
            }
        }

        private bool IsDebugLogEnabled()
        {
            if (ApplicationUnityConfig.UnityContainer.Resolve<Core.InMemoryDatabase.Interfaces.IInMemoryDb>() != null)
                return ApplicationUnityConfig.UnityContainer.Resolve<Core.InMemoryDatabase.Interfaces.IInMemoryDb>()
                           .TrackerConfigFromServer.TrackerSettings.LogLevelEnum ==
                       Core.InMemoryDatabase.Enums.LogLevel.DEBUG;

            return true;
        }

        /// <summary>
        /// When settings exist but hold no log level, the ?? default of ALL keeps info logging on;
        /// when the database resolves to null, logging is on as well.
        /// </summary>
        private bool IsInfoLogEnabled()
        {
            if (ApplicationUnityConfig.UnityContainer.Resolve<Core.InMemoryDatabase.Interfaces.IInMemoryDb>() != null)
            {
                var logLevel = ApplicationUnityConfig.UnityContainer.Resolve<Core.InMemoryDatabase.Interfaces.IInMemoryDb>()
                    .TrackerConfigFromServer?.TrackerSettings?.LogLevelEnum ?? Core.InMemoryDatabase.Enums.LogLevel.ALL;
                return logLevel == Core.InMemoryDatabase.Enums.LogLevel.DEBUG ||
                                logLevel == Core.InMemoryDatabase.Enums.LogLevel.INFO ||
                                logLevel == Core.InMemoryDatabase.Enums.LogLevel.ALL;
            }

            return true;
        }

        /// <summary>
        /// WARN is added to the info set, so a WARN level suppresses info lines but keeps warnings.
        /// </summary>
        private bool IsWarnLogEnabled()
        {
            if (ApplicationUnityConfig.UnityContainer.Resolve<Core.InMemoryDatabase.Interfaces.IInMemoryDb>() != null)
            {
                var logLevel = ApplicationUnityConfig.UnityContainer.Resolve<Core.InMemoryDatabase.Interfaces.IInMemoryDb>()
                    .TrackerConfigFromServer?.TrackerSettings?.LogLevelEnum ?? Core.InMemoryDatabase.Enums.LogLevel.ALL;
                return logLevel == Core.InMemoryDatabase.Enums.LogLevel.DEBUG ||
                                logLevel == Core.InMemoryDatabase.Enums.LogLevel.INFO ||
                                logLevel == Core.InMemoryDatabase.Enums.LogLevel.ALL ||
                                logLevel == Core.InMemoryDatabase.Enums.LogLevel.WARN;
            }

            return true;
        }

        /// <summary>
        /// ERROR widens the set once more; any level outside these five values turns off error
        /// lines written through Error(string).
        /// </summary>
        private bool IsErrorLogEnabled()
        {
            if (ApplicationUnityConfig.UnityContainer.Resolve<Core.InMemoryDatabase.Interfaces.IInMemoryDb>() != null)
            {
                var logLevel = ApplicationUnityConfig.UnityContainer.Resolve<Core.InMemoryDatabase.Interfaces.IInMemoryDb>()
                    .TrackerConfigFromServer?.TrackerSettings?.LogLevelEnum ?? Core.InMemoryDatabase.Enums.LogLevel.ALL;
                return logLevel == Core.InMemoryDatabase.Enums.LogLevel.DEBUG ||
                                logLevel == Core.InMemoryDatabase.Enums.LogLevel.INFO ||
                                logLevel == Core.InMemoryDatabase.Enums.LogLevel.ALL ||
                                logLevel == Core.InMemoryDatabase.Enums.LogLevel.WARN ||
                                logLevel == Core.InMemoryDatabase.Enums.LogLevel.ERROR;
            }

            return true;
        }

        #endregion
    }
}
