/*
 * Identifies what owns a task log block, with explicit values from zero to two.
 */
namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums
{
    public enum TaskLogBlockOwner
    {
        Session = 0,
        Idle = 1,
        FixedBreak = 2
    }
}
