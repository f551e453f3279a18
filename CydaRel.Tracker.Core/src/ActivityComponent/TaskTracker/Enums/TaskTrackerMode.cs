namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums
{
    public enum TaskTrackerMode
    {
        Off = 0,
        Legacy = 1,
        PreInstall = 2,
        Manual = 3,
        Automatic = 4,
        TaskOnly = 5,
        NoTask = 6
    }
}
