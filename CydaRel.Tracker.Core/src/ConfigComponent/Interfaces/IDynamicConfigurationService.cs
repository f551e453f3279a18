namespace CydaRel.Tracker.Core.ConfigComponent.Interfaces;

/// <summary>
/// Typed reads of the key/value settings the server sends with the tracker configuration.
/// </summary>
public interface IDynamicConfigurationService
{
    /// <summary>
    /// Reloads the settings from the configuration now held in memory.
    /// </summary>
    void Refresh();
}
