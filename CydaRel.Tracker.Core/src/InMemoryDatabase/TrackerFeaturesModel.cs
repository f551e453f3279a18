namespace CydaRel.Tracker.Core.InMemoryDatabase
{
    public class TrackerFeaturesModel
    {
        public bool ViewBreaksAndIdleTimes { get; set; }

        /// <summary>
        /// True when the user may see the day's tracker events (the Events tab).
        /// </summary>
        public bool ViewSystemEvents { get; set; }

        /// <summary>
        /// True when the user may see the day's detailed activity (the Activity and Apps tabs).
        /// </summary>
        public bool ViewDetailedActivity { get; set; }
    }
}
