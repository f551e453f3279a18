using System;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models
{
    public class TaskSessionPauseSegment
    {
        public DateTime StartUtc { get; set; }

        /// <summary>
        /// Null while the pause is still open.
        /// </summary>
        public DateTime? EndUtc { get; set; }
    }
}
