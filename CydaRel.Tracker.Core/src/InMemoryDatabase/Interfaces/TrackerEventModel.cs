using System;

namespace CydaRel.Tracker.Core.InMemoryDatabase.Interfaces
{
    /// <summary>
    /// One alert raised for the user on a timesheet day.
    /// </summary>
    public class TrackerEventModel
    {
        public Guid? UserId { get; set; }

        public DateTime TimeSheetDate { get; set; }

        public DateTime AlertDateTime { get; set; }

        public string AlertName { get; set; }
    }
}
