using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Entities;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    /// <summary>
    /// Fetches the signed-in user's projects, tasks and activity types from the server into
    /// ITaskTrackerMemory.TaskCache. A failed fetch keeps the cache as it was.
    /// </summary>
    public class TaskPrefetchService : ITaskPrefetchService
    {
        public const string ProjectsUrl = "ActTracker/ActTrackerApi/GetTaskTrackerProjects";

        private readonly ILoggingManager _loggingManager;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApiWrapper _apiWrapper;

        public TaskPrefetchService(ILoggingManager loggingManager, IInMemoryDb inMemoryDb, IApiWrapper apiWrapper)
        {
            _loggingManager = loggingManager;
            _inMemoryDb = inMemoryDb;
            _apiWrapper = apiWrapper;
        }

        public async Task PrefetchAsync()
        {
            try
            {
                _loggingManager.Enter(nameof(PrefetchAsync), nameof(TaskPrefetchService));
                var result = await _apiWrapper.PostEntityToApi(ProjectsUrl, new { _inMemoryDb.UserContextAppEntity?.UserId }).ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(result) || !result.TrimStart().StartsWith("{"))
                {
                    _loggingManager.Warn($"Task prefetch got no projects: {result}");
                    return;
                }
                var projectsResult = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                if (projectsResult?.Success == true && projectsResult.Data != null)
                {
                    ((ITaskTrackerMemory)_inMemoryDb).TaskCache = new TaskCacheModel
                    {
                        FetchedUtc = DateTime.UtcNow,
                        Projects = JsonConvert.DeserializeObject<List<ProjectAppEntity>>(JsonConvert.SerializeObject(projectsResult.Data))
                    };
                }
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(PrefetchAsync), nameof(TaskPrefetchService));
            }
            finally
            {
                _loggingManager.Exit(nameof(PrefetchAsync), nameof(TaskPrefetchService));
            }
        }
    }
}
