namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums
{
    public enum TaskRecordType
    {
        Working = 0,
        Break = 1
    }
}
