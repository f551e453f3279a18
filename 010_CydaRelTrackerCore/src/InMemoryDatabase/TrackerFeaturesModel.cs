namespace CydaRel.Tracker.Core.InMemoryDatabase
{
    public class TrackerFeaturesModel
    {
        public bool ViewBreaksAndIdleTimes { get; set; }
    }
}
