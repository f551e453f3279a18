/*
 * Contract for an API logger that can be switched on or off and deletes old log files.
 */
namespace CydaRel.Tracker.Core.Common;

public interface IApiLogger
{
    void Log(string message);
    bool IsEnabled { get; set; }
    void DeleteOldLogFiles();
}
