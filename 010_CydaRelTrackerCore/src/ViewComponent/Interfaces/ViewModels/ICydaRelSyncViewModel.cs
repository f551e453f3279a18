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
}
