namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

/// <summary>
/// Registers the tracker to start with the user's session.
/// </summary>
public interface IStartUpManagerService
{
    void AddApplicationToCurrentUserStartup();

    void CreateTaskScheduler(string prefix);

    void DeleteTaskScheduler(string prefix);
}
