/*
 * Contract for a server sync logger that can be switched on or off and deletes old log files.
 */
namespace CydaRel.Tracker.Core.Common;

public interface IServerSyncLogger
{
    void Log(string message);
    bool IsEnabled { get; set; }
    void DeleteOldLogFiles();
}
