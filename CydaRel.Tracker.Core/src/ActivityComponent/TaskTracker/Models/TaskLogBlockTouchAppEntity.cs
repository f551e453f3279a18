/*
 * Holds one task log block's state as plain settable properties, with an identity check and a
 * readable string form; nothing here validates the fields or ties them to each other.
 */
using System;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models
{
    public class TaskLogBlockTouchAppEntity
    {
        public Guid SessionId { get; set; }

        public TaskLogBlockOwner Owner { get; set; }

        public TaskRecordType RecordType { get; set; }

        public DateTime OpenedUtc { get; set; }

        public DateTime TouchUtc { get; set; }

        public DateTime? ScheduledCeilingUtc { get; set; }

        public DateTime LastPublishedTouchUtc { get; set; }

        public bool WatermarkPending { get; set; }

        public long AccumulatedSeconds { get; set; }

        public string TaskId { get; set; }

        public string ProjectAreaId { get; set; }

        public string ActivityTypeId { get; set; }

        public TaskTrackerMode TrackerMode { get; set; }

        public DateTime? TimeSheetDate { get; set; }

        /// <summary>
        /// A match needs session, record type and open time all equal; Owner, task fields and touch
        /// times are ignored, so a block whose touch time has moved still matches. DateTime
        /// equality compares ticks only, not Kind.
        /// </summary>
        public bool IsSameBlockAs(Guid sessionId, TaskRecordType recordType, DateTime openedUtc)
        {
            return SessionId == sessionId
                && RecordType == recordType
                && OpenedUtc == openedUtc;
        }

        public override string ToString()
        {
            // The round-trip "O" format keeps full tick precision in each time, and an unset
            // ceiling prints as "(none)".
            return "TaskLogBlockTouch[" + Owner + " " + RecordType
                + " session=" + SessionId
                + " opened=" + OpenedUtc.ToString("O")
                + " touch=" + TouchUtc.ToString("O")
                + " published=" + LastPublishedTouchUtc.ToString("O")
                + " ceiling=" + (ScheduledCeilingUtc.HasValue ? ScheduledCeilingUtc.Value.ToString("O") : "(none)")
                + " pending=" + WatermarkPending + "]";
        }
    }
}
