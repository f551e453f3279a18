using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

/// <summary>
/// The sync button and its status.
/// </summary>
public interface ICydaRelSyncViewModel
{
    RelayCommand SyncCommand { get; }

    IInMemoryDb InMemoryDb { get; }

    IStatusCounterProvider StatusCounterProvider { get; }

    /// <summary>
    /// True while the company is on its trial; the subscription check tells an ended trial from an ended
    /// subscription by it.
    /// </summary>
    bool IsOnTrail { get; }

    bool InvertedIsOnTrail { get; }

    /// <summary>
    /// Fetches the configuration again (after a renewal the subscription check goes away).
    /// </summary>
    RelayCommand RefreshCommand { get; }
}
