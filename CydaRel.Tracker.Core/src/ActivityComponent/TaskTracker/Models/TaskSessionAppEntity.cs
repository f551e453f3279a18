using System;
using System.Collections.Generic;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models
{
    /// <summary>
    /// The task session held in memory while it runs. A new session gets its own id, since the
    /// starts create it without setting one.
    /// </summary>
    public class TaskSessionAppEntity
    {
        public Guid SessionId { get; set; } = Guid.NewGuid();

        public string TaskId { get; set; }

        public string ProjectId { get; set; }

        public string ActivityTypeId { get; set; }

        public DateTime StartedUtc { get; set; }

        public DateTime? EndedUtc { get; set; }

        public TaskSessionState State { get; set; }

        public TaskTrackerMode StartedInMode { get; set; }

        /// <summary>
        /// Set while the session is paused; null while it runs.
        /// </summary>
        public DateTime? PausedAtUtc { get; set; }

        public TimeSpan TotalPausedDuration { get; set; }

        public List<TaskSessionPauseSegment> PauseSegments { get; set; } = new List<TaskSessionPauseSegment>();
    }
}
