namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

/// <summary>
/// Writes facts about the running application and machine to the log.
/// </summary>
public interface ISystemInfoService
{
    void LogFileVersion();

    void LogProcessorInfo();
}
