using System;

namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>
    /// One tracked event as the events list shows it.
    /// </summary>
    public class TrackerEventsSummaryDisplayModel
    {
        public DateTime EventDateTime { get; set; }
        public string EventSummary { get; set; }
    }
}
