using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Entities;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    /// <summary>
    /// Holds the task tracker's events until a flush posts them to the server in one batch. A
    /// batch leaves the queue only when the server accepted it. Entries enqueued with persist are
    /// also kept in PendingTaskEvents.json next to the local database until they are synced, and
    /// are read back at the next start.
    /// </summary>
    public class TaskEventBatchSyncService : ITaskEventBatchSyncService
    {
        public const string TaskEventsUrl = "ActTracker/ActTrackerApi/UpsertTaskTrackerEvents";

        private readonly ILoggingManager _loggingManager;
        private readonly IApiWrapper _apiWrapper;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly string _persistedEventsPath;
        private readonly List<(TaskLogAppEntity Entry, bool Persist)> _pending = new List<(TaskLogAppEntity, bool)>();
        private int _flushing;

        public TaskEventBatchSyncService(ILoggingManager loggingManager, IApiWrapper apiWrapper,
            IApplicationDateTimeService applicationDateTimeService, IConfigManager configManager)
        {
            _loggingManager = loggingManager;
            _apiWrapper = apiWrapper;
            _applicationDateTimeService = applicationDateTimeService;
            _persistedEventsPath = Path.Combine(configManager.CydaRelDBPathNew, configManager.ProductModuleName, "PendingTaskEvents.json");
            Utilities.TryCatch("Reading the persisted task events", () =>
            {
                if (File.Exists(_persistedEventsPath))
                {
                    var persisted = JsonConvert.DeserializeObject<List<TaskLogAppEntity>>(File.ReadAllText(_persistedEventsPath));
                    _pending.AddRange(persisted.Select(x => (x, true)));
                }
            });
        }

        public int PendingCount
        {
            get
            {
                lock (_pending)
                {
                    return _pending.Count;
                }
            }
        }

        public void Enqueue(TaskLogAppEntity entry, bool persist = false, bool applyTimeOffset = false)
        {
            if (applyTimeOffset)
            {
                // The server clock's lead over this machine's clock.
                entry.OccurredUtc += _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime - DateTime.UtcNow;
            }
            lock (_pending)
            {
                _pending.Add((entry, persist));
                if (persist)
                {
                    SavePersisted();
                }
            }
        }

        public async Task FlushAsync()
        {
            // One flush at a time; a second caller leaves its events to the running one or the next.
            if (Interlocked.CompareExchange(ref _flushing, 1, 0) != 0)
            {
                return;
            }
            try
            {
                List<(TaskLogAppEntity Entry, bool Persist)> batch;
                lock (_pending)
                {
                    batch = _pending.ToList();
                }
                if (batch.Count == 0)
                {
                    return;
                }

                var result = await _apiWrapper.PostEntityToApi(TaskEventsUrl, batch.Select(x => x.Entry).ToList()).ConfigureAwait(false);
                var accepted = !string.IsNullOrWhiteSpace(result) && result.TrimStart().StartsWith("{")
                               && JsonConvert.DeserializeObject<PrivoNorJsonResult>(result)?.Success == true;
                _loggingManager.Info($"Task events batch of {batch.Count} {(accepted ? "synced" : "kept for the next flush")}: {result}");
                if (accepted)
                {
                    lock (_pending)
                    {
                        _pending.RemoveAll(x => batch.Any(b => ReferenceEquals(b.Entry, x.Entry)));
                        if (batch.Any(x => x.Persist))
                        {
                            SavePersisted();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(FlushAsync), nameof(TaskEventBatchSyncService));
            }
            finally
            {
                Interlocked.Exchange(ref _flushing, 0);
            }
        }

        /// <summary>
        /// Called under the queue lock.
        /// </summary>
        private void SavePersisted()
        {
            Utilities.TryCatch("Saving the persisted task events", () =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_persistedEventsPath));
                File.WriteAllText(_persistedEventsPath, JsonConvert.SerializeObject(_pending.Where(x => x.Persist).Select(x => x.Entry).ToList()));
            });
        }
    }
}
