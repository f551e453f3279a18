using System;
using SQLite;

namespace CydaRel.Tracker.Core.DatabaseComponent.DbEntities
{
    /// <summary>
    /// A single row (Id 1) remembering the last task session started and the first start of the
    /// local day.
    /// </summary>
    public class TaskTrackerDayMarkerDbEntity
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string UserId { get; set; }

        public string LastTaskId { get; set; }

        public string LastProjectId { get; set; }

        public string LastActivityTypeId { get; set; }

        public DateTime? LastSessionStartedUtc { get; set; }

        public bool LastSessionWasNoTask { get; set; }

        public DateTime? Mode3DayStartUtc { get; set; }

        /// <summary>
        /// The local day Mode3AccumulatedSeconds counts for.
        /// </summary>
        public DateTime? Mode3Date { get; set; }

        public long Mode3AccumulatedSeconds { get; set; }
    }
}
