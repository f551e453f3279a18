namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

/// <summary>
/// The versions of the browsers installed on the machine, as text.
/// </summary>
public interface IBrowserService
{
    string GetChromeVersion();

    string GetFirefoxVersion();

    string GetEdgeVersion();
}
