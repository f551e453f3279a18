/*
 * Backs a sync view that offers a manual sync command, a refresh command and a trail flag read
 * from the server configuration. SyncCommand starts a server sync, a batch flush and a timer
 * broadcast in that order, and none of the three is awaited. RefreshCommand repeats only the
 * server sync. IsOnTrail and its inverse are computed on each read, so the constructor
 * re-announces both whenever the in-memory database reports a new server configuration.
 */
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class CydaRelSyncViewModel : ViewModelBase, ICydaRelSyncViewModel
    {
        public CydaRelSyncViewModel(IInMemoryDb inMemoryDb,
            IServerService serverService,
            IStatusCounterProvider statusCounterProvider,
            ITaskEventBatchSyncService taskEventBatchSync,
            IEttTimerHubClient ettTimerHubClient)
        {
            InMemoryDb = inMemoryDb;
            StatusCounterProvider = statusCounterProvider;
            // Each call's result is discarded, so later calls start without waiting for earlier
            // ones. The batch sync and hub client may be null and are then skipped, but
            // serverService is called without a check.
            SyncCommand = new RelayCommand(() =>
            {
                serverService.TrySyncToServerAsync("Manual trigger syncing", null);
                taskEventBatchSync?.FlushAsync();
                ettTimerHubClient?.BroadcastTimerSyncAsync();
            });
            // A renewed subscription shows in the configuration, which the sync fetches again.
            RefreshCommand = new RelayCommand(() => serverService.TrySyncToServerAsync("User refreshed the subscription", null));
            // The handler matches the property name as a string, so a change to any other property
            // raises nothing here.
            InMemoryDb.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == "TrackerConfigFromServer")
                {
                    OnPropertyChanged(nameof(IsOnTrail));
                    OnPropertyChanged(nameof(InvertedIsOnTrail));
                }
            };
        }

        public RelayCommand SyncCommand { get; set; }

        public RelayCommand RefreshCommand { get; }

        public IInMemoryDb InMemoryDb { get; }

        public IStatusCounterProvider StatusCounterProvider { get; }

        /// <summary>
        /// False while no configuration is held.
        /// </summary>
        public bool IsOnTrail => InMemoryDb.TrackerConfigFromServer?.TrackerSettings?.IsOnTrail == true;

        /// <summary>
        /// Derived from IsOnTrail, so it is true whenever no configuration is held.
        /// </summary>
        public bool InvertedIsOnTrail => !IsOnTrail;
    }
}
