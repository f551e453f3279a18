namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models
{
    public class TaskItemAppEntity
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Code { get; set; }

        public string ProjectName { get; set; }
    }
}
