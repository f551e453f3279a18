using System;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models
{
    /// <summary>
    /// One immutable task event of the session event log, queued for batch sync to the server.
    /// </summary>
    public class TaskLogAppEntity
    {
        public Guid SessionId { get; set; }

        public string TaskId { get; set; }

        public string ProjectAreaId { get; set; }

        public string ActivityTypeId { get; set; }

        public TaskEventType Type { get; set; }

        public DateTime OccurredUtc { get; set; }

        public TaskPauseReason? Reason { get; set; }

        public TaskTrackerMode TrackerMode { get; set; }

        public long? AccumulatedSeconds { get; set; }

        public TaskRecordType RecordType { get; set; }

        public DateTime? TimeSheetDate { get; set; }

        public DateTime? BlockStartUtc { get; set; }

        public DateTime? BlockEndUtc { get; set; }

        public bool UserInitiated { get; set; }

        public string ReasonName { get; set; }

        public string Comment { get; set; }

        public string BreakQuestionAnswersJson { get; set; }

        public bool? IsWorkingReason { get; set; }
    }
}
