using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    public interface ITaskEventBatchSyncService
    {
        /// <summary>
        /// persist keeps the entry on disk until it is synced; applyTimeOffset shifts its time by
        /// the server clock offset.
        /// </summary>
        void Enqueue(TaskLogAppEntity entry, bool persist = false, bool applyTimeOffset = false);

        int PendingCount { get; }

        Task FlushAsync();
    }
}
