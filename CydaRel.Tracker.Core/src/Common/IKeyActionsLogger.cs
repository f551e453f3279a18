/*
 * Contract for a key actions logger that can be switched on or off and deletes old log files.
 */
namespace CydaRel.Tracker.Core.Common;

public interface IKeyActionsLogger
{
    void Log(string message);
    bool IsEnabled { get; set; }
    void DeleteOldLogFiles();
}
