using System;

namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>
    /// One row of the Activity tab: an application span of the day.
    /// </summary>
    public class MyActivityDisplayModel
    {
        public string ApplicationName { get; set; }

        public DateTime StartTime { get; set; }

        public long SpentTimeInMilliseconds { get; set; }
    }
}
