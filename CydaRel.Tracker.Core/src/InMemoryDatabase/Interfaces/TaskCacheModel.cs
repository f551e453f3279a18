using System;
using System.Collections.Generic;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;

namespace CydaRel.Tracker.Core.InMemoryDatabase.Interfaces
{
    /// <summary>
    /// The projects (with their tasks and activities) last fetched for the task tracker.
    /// </summary>
    public class TaskCacheModel
    {
        /// <summary>
        /// Null until the first fetch.
        /// </summary>
        public DateTime? FetchedUtc { get; set; }

        public List<ProjectAppEntity> Projects { get; set; } = new List<ProjectAppEntity>();
    }
}
