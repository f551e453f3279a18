using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.InMemoryDatabase
{
    /// <summary>
    /// Start and end of a scheduled (fixed) break, in UTC.
    /// </summary>
    public class FixedBreakTimings
    {
        public ApplicationDateTimeEntity BreakStartTimeInUtc { get; set; }

        public ApplicationDateTimeEntity BreakEndTimeInUtc { get; set; }
    }
}
