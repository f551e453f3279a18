namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models
{
    public class ActivityTypeAppEntity
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
