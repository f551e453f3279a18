using System;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events
{
    /// <summary>
    /// Raised for each session closed by crash recovery, with the seconds credited to it.
    /// </summary>
    public class TaskSessionRecoveredEventArgs : EventArgs
    {
        public TaskSessionRecoveredEventArgs(string stoppedSessionId, string taskId, string projectId, string activityTypeId,
            DateTime stopUtc, long accumulatedSeconds, TaskTrackerMode mode)
        {
            StoppedSessionId = stoppedSessionId;
            TaskId = taskId;
            ProjectId = projectId;
            ActivityTypeId = activityTypeId;
            StopUtc = stopUtc;
            AccumulatedSeconds = accumulatedSeconds;
            Mode = mode;
        }

        public string StoppedSessionId { get; }

        public string TaskId { get; }

        public string ProjectId { get; }

        public string ActivityTypeId { get; }

        public DateTime StopUtc { get; }

        public long AccumulatedSeconds { get; }

        public TaskTrackerMode Mode { get; }
    }
}
