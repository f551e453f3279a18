/*
 * Contract for the logging manager: it is set up from a config manager, writes debug, info, warn
 * and error messages, traces method entry and exit, sets custom properties and log levels, and
 * flushes or deletes old logs.
 */
using System;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.InMemoryDatabase.Enums;

namespace CydaRel.Tracker.Core.Common;

public interface ILoggingManager
{
    void Initialize(IConfigManager configManager);

    void FlushLog();

    void Debug(string message, string methodName = null, string fileName = null);

    void Enter(string methodName, string fileName = null);

    void Exit(string methodName, string fileName = null);

    /// <summary>
    /// The Func overloads take a function that produces the message instead of a finished string.
    /// </summary>
    void Info(Func<string> messageFunc);

    void Debug(Func<string> messageFunc);

    void Info(string message, string methodName = null, string fileName = null);

    void Warn(string message);

    void Error(string message, string methodName = null, string fileName = null);

    void Error(string message, Exception exception);

    void Error(Exception exception, string methodName = null, string fileName = null);
    void SetCustomProperty(string userid, string toString);
    void ChangeLogLevel(LogLevel logLevelEnum);

    /// <summary>
    /// Elastic logging has its own level, set apart from ChangeLogLevel.
    /// </summary>
    void SetElasticLogLevel(LogLevel elasticLogLevelEnum);
    void DeleteOldLogFiles();
}
