using System;
using System.Collections.Generic;
using System.Linq;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    /// <summary>
    /// The task tracker's view of the prefetched projects (ITaskTrackerMemory.TaskCache) with the
    /// tasks the user started lately: recent is the last ten started, newest first; favourites are
    /// the five started most often. CacheChanged is raised when either changes.
    /// </summary>
    public class TaskCacheService : ITaskCacheService
    {
        private const int RecentCount = 10;
        private const int FavoriteCount = 5;

        private readonly ITaskTrackerMemory _taskTrackerMemory;
        private readonly List<string> _recentTaskIds = new List<string>();
        private readonly Dictionary<string, int> _startCounts = new Dictionary<string, int>();

        public TaskCacheService(IInMemoryDb inMemoryDb)
        {
            _taskTrackerMemory = (ITaskTrackerMemory)inMemoryDb;
            inMemoryDb.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(ITaskTrackerMemory.TaskCache))
                {
                    CacheChanged?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        public event EventHandler CacheChanged;

        public List<ProjectAppEntity> GetProjects()
        {
            return _taskTrackerMemory.TaskCache?.Projects?.ToList() ?? new List<ProjectAppEntity>();
        }

        public List<TaskItemAppEntity> GetFavorites()
        {
            lock (_recentTaskIds)
            {
                return Resolve(_startCounts.OrderByDescending(x => x.Value).Select(x => x.Key).Take(FavoriteCount));
            }
        }

        public List<TaskItemAppEntity> GetRecent()
        {
            lock (_recentTaskIds)
            {
                return Resolve(_recentTaskIds.ToList());
            }
        }

        public void PushRecent(string taskId)
        {
            if (string.IsNullOrEmpty(taskId))
            {
                return;
            }
            lock (_recentTaskIds)
            {
                _recentTaskIds.Remove(taskId);
                _recentTaskIds.Insert(0, taskId);
                if (_recentTaskIds.Count > RecentCount)
                {
                    _recentTaskIds.RemoveAt(RecentCount);
                }
                _startCounts[taskId] = _startCounts.TryGetValue(taskId, out var count) ? count + 1 : 1;
            }
            CacheChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Tasks no longer in the cache are left out.
        /// </summary>
        private List<TaskItemAppEntity> Resolve(IEnumerable<string> taskIds)
        {
            var tasks = GetProjects().SelectMany(p => p.Tasks ?? new List<TaskItemAppEntity>()).ToList();
            return taskIds.Select(id => tasks.FirstOrDefault(t => t.Id == id)).Where(t => t != null).ToList();
        }
    }
}
