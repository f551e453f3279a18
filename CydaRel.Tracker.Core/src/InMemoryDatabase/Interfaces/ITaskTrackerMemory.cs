using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;

namespace CydaRel.Tracker.Core.InMemoryDatabase.Interfaces
{
    /// <summary>
    /// The task tracker's part of the in-memory state.
    /// </summary>
    public interface ITaskTrackerMemory
    {
        TaskSessionAppEntity CurrentTaskSession { get; set; }

        EttUserContextModel EttUserContext { get; set; }

        TaskCacheModel TaskCache { get; set; }
    }
}
