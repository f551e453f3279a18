namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

/// <summary>
/// Tells whether the tracker runs silently, without showing any window.
/// </summary>
public interface ISilentModeHelper
{
    /// <summary>
    /// logTheCheck false keeps frequent callers out of the log.
    /// </summary>
    bool IsTheApplicationRunningInSilentMode(bool logTheCheck = true);
}
