using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>
    /// One row of the Time tab: an activity period of the day.
    /// </summary>
    public class DayActivitySummaryDisplayModel
    {
        public ApplicationDateTimeEntity StartTimeUtc { get; set; }

        public ApplicationDateTimeEntity EndTimeUtc { get; set; }

        public string DisplayStatus { get; set; }

        public long TimeInMilliseconds { get; set; }

        /// <summary>
        /// The row's background colour, by the period's status.
        /// </summary>
        public string StatusRepresentingRowBackgroundColor { get; set; }
    }
}
