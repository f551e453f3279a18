namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

/// <summary>
/// Starts the product's uninstaller.
/// </summary>
public interface ICydaRelUninstallService
{
    void Uninstall();
}
