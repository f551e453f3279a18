namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums
{
    public enum TaskEventType
    {
        Start = 0,
        Stop = 1,
        Pause = 2,
        Resume = 3,
        Heartbeat = 4
    }
}
