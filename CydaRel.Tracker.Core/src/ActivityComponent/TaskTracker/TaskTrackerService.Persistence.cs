/*
 * Saves tracker state to the local SQLite store so it can be restored later: the live task session
 * goes in its own row, and a separate day-marker row records whether the last session had a task
 * and, if so, which task, project and activity. The two day-marker writers share one
 * read-modify-write path: they load the existing row through ReadDayMarkerRowAsync or start a new
 * row with Id 1, overwrite fields, pass it to StampMode3DayStartIfFirstOfDay, then upsert it. Each
 * public method returns quietly when no connection exists and logs failures instead of rethrowing
 * them.
 */
namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    using System;
    using System.Threading.Tasks;
    using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
    using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

    public partial class TaskTrackerService : ITaskTrackerService
    {
        #region The Task Tracker Service's Methods

        public async Task PersistCurrentSessionAsync()
        {
            try
            {
                // Without a connection the session is only reported in the log as not persisted;
                // nothing is thrown.
                if (_localDb?.SqlLiteAsyncConnection == null)
                {
                    _loggingManager.Info("[TaskTracker] PersistCurrentSession: " +
                        "SqlLiteAsyncConnection is null — session NOT persisted for crash recovery.",
                        null, null);
                    return;
                }

                // If the in-memory store is null or does not implement ITaskTrackerMemory, this
                // line throws, and the catch below logs it like any other failure.
                var current = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
                if (current == null)
                    return;

                // UserId stays null when no user context is loaded; LastPersistedUtc takes the
                // application clock rather than the system clock.
                var entity = new TaskSessionDbEntity(current)
                {
                    UserId = _inMemoryDb?.UserContextAppEntity?.UserId.ToString(),
                    LastPersistedUtc =
                        _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime
                };

                // InsertOrReplace overwrites any row with the same primary key as the entity
                // instead of adding a duplicate.
                await _localDb.SqlLiteAsyncConnection
                    .InsertOrReplaceAsync(entity)
                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, "PersistCurrentSessionAsync", "TaskTrackerService");
            }
        }

        public async Task PersistLastSessionNoTaskAsync()
        {
            try
            {
                if (_localDb?.SqlLiteAsyncConnection == null) return;

                var entity = await ReadDayMarkerRowAsync().ConfigureAwait(false)
                             ?? new TaskTrackerDayMarkerDbEntity { Id = 1 };

                // Id is forced to 1 even on a loaded row, so every upsert targets the same single
                // marker row.
                entity.Id = 1;
                entity.UserId = _inMemoryDb?.UserContextAppEntity
                                ?.UserId.ToString();
                // Only the flag and start time change here; the task, project and activity fields
                // keep whatever was read, so they still name the last real task.
                entity.LastSessionWasNoTask = true;
                entity.LastSessionStartedUtc =
                    _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
                StampMode3DayStartIfFirstOfDay(entity, entity.LastSessionStartedUtc);

                await _localDb.SqlLiteAsyncConnection
                    .InsertOrReplaceAsync(entity)
                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, "PersistLastSessionNoTaskAsync", "TaskTrackerService");
            }
        }

        public async Task PersistLastTaskPointerAsync(
            string taskId, string projectId, string activityId, DateTime? startedUtc)
        {
            try
            {
                if (_localDb?.SqlLiteAsyncConnection == null) return;

                var entity = await ReadDayMarkerRowAsync().ConfigureAwait(false)
                             ?? new TaskTrackerDayMarkerDbEntity { Id = 1 };

                entity.Id = 1;
                entity.UserId = _inMemoryDb?.UserContextAppEntity
                                ?.UserId.ToString();
                entity.LastTaskId = taskId;
                entity.LastProjectId = projectId;
                entity.LastActivityTypeId = activityId;
                // A caller-supplied start time wins; null falls back to the current application
                // time.
                entity.LastSessionStartedUtc =
                    startedUtc ?? _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
                entity.LastSessionWasNoTask = false;
                StampMode3DayStartIfFirstOfDay(entity, entity.LastSessionStartedUtc);

                await _localDb.SqlLiteAsyncConnection
                    .InsertOrReplaceAsync(entity)
                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, "PersistLastTaskPointerAsync", "TaskTrackerService");
            }
        }

        private async Task<TaskTrackerDayMarkerDbEntity> ReadDayMarkerRowAsync()
        {
            try
            {
                // A missing table, an empty table or another user's row all yield null, so callers
                // build a new row with Id 1.
                if (_localDb?.TaskTrackerDayMarkersTable == null) return null;

                var rows = await _localDb.TaskTrackerDayMarkersTable
                    .ToListAsync().ConfigureAwait(false);
                if (rows == null || rows.Count == 0) return null;

                // Only the first row is examined.
                var row = rows[0];
                var currentUser = _inMemoryDb?.UserContextAppEntity?.UserId.ToString();
                // With no known current user, the row is returned whatever its owner; otherwise
                // owners must match ignoring case, e.g. row "A" against user "B" gives null.
                if (!string.IsNullOrEmpty(currentUser) &&
                    !string.Equals(row.UserId, currentUser, StringComparison.OrdinalIgnoreCase))
                    return null;

                return row;
            }
            catch (Exception exception)
            {
                // Returning null lets the writers continue as if no row existed, replacing it.
                _loggingManager.Error(exception, "ReadDayMarkerRowAsync", "TaskTrackerService");
                return null;
            }
        }

        #endregion
    }
}
