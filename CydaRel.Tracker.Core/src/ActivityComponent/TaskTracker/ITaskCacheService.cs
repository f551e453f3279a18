using System;
using System.Collections.Generic;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    public interface ITaskCacheService
    {
        event EventHandler CacheChanged;

        List<ProjectAppEntity> GetProjects();

        List<TaskItemAppEntity> GetFavorites();

        List<TaskItemAppEntity> GetRecent();

        void PushRecent(string taskId);
    }
}
