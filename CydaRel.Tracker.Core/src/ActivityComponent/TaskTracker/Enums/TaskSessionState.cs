namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums
{
    public enum TaskSessionState
    {
        Idle = 0,
        Running = 1,
        NoTaskRunning = 2,
        UserPaused = 3,
        FixedBreak = 4,
        FixedBreakPaused = 5,
        FixedBreakRunning = 6,
        CustomBreakRunning = 7
    }
}
