using System.Collections.Generic;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models
{
    public class ProjectAppEntity
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<TaskItemAppEntity> Tasks { get; set; } = new List<TaskItemAppEntity>();

        public List<ActivityTypeAppEntity> Activities { get; set; } = new List<ActivityTypeAppEntity>();
    }
}
