namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums
{
    public enum TaskPauseReason
    {
        UserBreak = 0,
        FixedBreak = 1,
        DayFinished = 2,
        UserLogout = 3
    }
}
