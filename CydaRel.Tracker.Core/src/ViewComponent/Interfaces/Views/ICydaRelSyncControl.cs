namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The last-sync line with its sync-now link.
/// </summary>
public interface ICydaRelSyncControl
{
}
