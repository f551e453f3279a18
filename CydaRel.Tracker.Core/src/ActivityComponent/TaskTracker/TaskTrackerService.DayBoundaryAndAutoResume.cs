using System;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using Unity;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    /// <summary>
    /// Coordinator implementing the Session Event Log model. Drives user actions
    /// through <see cref="TaskSessionAppEntity"/> state transitions while emitting
    /// immutable <see cref="TaskLogAppEntity"/> events that are batch-synced.
    /// </summary>
    public partial class TaskTrackerService : ITaskTrackerService
    {
        /// <summary>
        /// Splits only a Running or NoTaskRunning session; any other state, no session, or an
        /// active fixed break leaves everything as is. The old session is stopped and a new one
        /// started with the same target, so the time before the boundary stays on the old timesheet
        /// day.
        /// </summary>
        private async Task SplitActiveSessionAtShiftDayBoundaryAsync()
        {
            var current = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
            if (current == null)
            {
                return;
            }

            if (current.State != TaskSessionState.Running
                && current.State != TaskSessionState.NoTaskRunning)
            {
                return;
            }

            // While a fixed break is active the break flow owns the session
            // boundaries, so the rollover does not close and re-open it.
            if (IsOnFixedBreakNow())
            {
                return;
            }

            // The target is read before the stop, so the re-open does not depend on what
            // StopInternalAsync leaves in CurrentTaskSession.
            var taskId = current.TaskId;
            var projectId = current.ProjectId;
            var activityTypeId = current.ActivityTypeId;

            // ONE shared instant for the outgoing session's Pause/Stop AND the new
            // session's Play/TaskChanged.
            var sharedNow = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;

            _loggingManager.Info(
                $"[TaskTracker] Shift-day rollover — splitting running session {current.SessionId} state={current.State} "
                + $"taskId={taskId ?? "(null)"} projectId={projectId ?? "(null)"} at {sharedNow:O}.");

            // The stop must come before the start. Both use sharedNow, so the old session's end
            // equals the new session's start, with no gap and no overlap between them.
            await StopInternalAsync(
                reason: "ShiftDayRollover",
                occurredUtcOverride: sharedNow).ConfigureAwait(false);

            // Re-open with the same target. StartInternalAsync / StartOnProjectInternalAsync
            // re-resolve the timesheet date, so the new session lands on today.
            if (!string.IsNullOrEmpty(taskId))
            {
                await StartInternalAsync(taskId: taskId, occurredUtcOverride: sharedNow, suppressOutboundEvent: false, allowNoTaskInAnyMode: false).ConfigureAwait(false);
            }
            else if (!string.IsNullOrEmpty(projectId))
            {
                await StartOnProjectInternalAsync(projectId: projectId, activityTypeId: activityTypeId, overrideUtc: sharedNow).ConfigureAwait(false);
            }
            else
            {
                // Task-less session — reopen as NoTaskRunning.
                await StartInternalAsync(taskId: null, occurredUtcOverride: sharedNow, suppressOutboundEvent: false, allowNoTaskInAnyMode: true).ConfigureAwait(false);
            }
        }

        // Reacts to the two time-summary transitions that matter:
        //   - TimeSheetDate changed → rollover handler.
        //   - FinishDateTimeEntity changed → the day was finished; stop any active session.
        private void OnTimeSummaryPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CydaRel.Tracker.Core.InMemoryDatabase.AppEntities.TimeSummaryAppEntity.TimeSheetDate))
            {
                // The handler is synchronous, so the rollover is started and not awaited. Return
                // so a TimeSheetDate change never also runs the day-finish path.
                HandleTimeSheetDateRolloverAsync();
                return;
            }

            if (e.PropertyName == nameof(CydaRel.Tracker.Core.InMemoryDatabase.AppEntities.TimeSummaryAppEntity.FinishDateTimeEntity))
            {
                // Not awaited; OnDayFinishedAsync catches and logs its own exceptions.
                OnDayFinishedAsync();
            }
        }

        /// <summary>
        /// When the supplied Play timestamp is the first of its local day,
        /// stamps <see cref="TaskTrackerDayMarkerDbEntity.Mode3DayStartUtc"/>.
        /// An existing stamp from the same local day is left untouched.
        /// </summary>
        private void StampMode3DayStartIfFirstOfDay(TaskTrackerDayMarkerDbEntity row, DateTime? startedUtc)
        {
            try
            {
                if (row == null || !startedUtc.HasValue) return;
                // Days are compared in local time, not UTC. With a local offset of +02:00, a Play
                // at 23:30 UTC falls on the next local day at 01:30, so it can replace a stamp
                // made earlier the same UTC date.
                var startedLocal = DateTime.SpecifyKind(startedUtc.Value, DateTimeKind.Utc).ToLocalTime().Date;
                if (row.Mode3DayStartUtc.HasValue)
                {
                    var existingLocal = DateTime.SpecifyKind(row.Mode3DayStartUtc.Value, DateTimeKind.Utc).ToLocalTime().Date;
                    // A stamp from the same local day wins, so only the first Play of that day
                    // sticks. A stamp from any other local day, earlier or later, is overwritten.
                    if (existingLocal == startedLocal) return;
                }
                row.Mode3DayStartUtc = startedUtc;
                _loggingManager.Info(
                    $"[TaskTracker] Mode3 day-start stamped => {startedUtc:yyyy-MM-dd HH:mm:ss}Z");
            }
            catch (Exception ex)
            {
                // On failure the row keeps whatever stamp it had.
                _loggingManager.Error(ex, nameof(StampMode3DayStartIfFirstOfDay), nameof(TaskTrackerService));
            }
        }

        /// <summary>
        /// Exception-safe: true when the in-memory task cache has been fetched or
        /// holds a non-empty project list.
        /// </summary>
        private bool IsTaskCacheReady()
        {
            try
            {
                var cache = ((ITaskTrackerMemory)_inMemoryDb).TaskCache;
                if (cache == null) return false;
                // Once a fetch has happened, the cache counts as ready even with zero projects. A
                // missing task is then refused instead of started blind.
                if (cache.FetchedUtc.HasValue) return true;
                return cache.Projects != null && cache.Projects.Count > 0;
            }
            catch { return false; }
        }

        private async Task DeletePersistedSessionAsync(Guid? sessionId)
        {
            try
            {
                // A null or empty id deletes nothing.
                if (_localDb == null || sessionId == null || sessionId == Guid.Empty)
                {
                    return;
                }
                await _localDb.DeleteRecordAsync<TaskSessionDbEntity>($"'{sessionId}'").ConfigureAwait(false);
            }
            catch (Exception ex) { _loggingManager.Error(ex, nameof(DeletePersistedSessionAsync), nameof(TaskTrackerService)); }
        }

        /// <summary>
        /// The pending recovery fields are copied once. Every gate before the CompareExchange
        /// returns without consuming the single attempt and leaves the pending target in place, so
        /// a later call can still resume. The day-finish gate is the exception: it also drops the
        /// target.
        /// </summary>
        private void TryAutoResumeRecoveredTask()
        {
            var taskId = _pendingRecoveryTaskId;
            var wasNoTask = _pendingRecoveryIsNoTaskSession;
            var projectId = _pendingRecoveryProjectId;
            var activityId = _pendingRecoveryActivityTypeId;
            var recoveredLastPersistedUtc = _pendingRecoveryLastPersistedUtc;

            // There is nothing to resume unless there is a task id, a project id, or the task-less
            // flag.
            if (string.IsNullOrEmpty(taskId) && !wasNoTask && string.IsNullOrEmpty(projectId))
            {
                return;
            }

            if (_currentMode != TaskTrackerMode.Manual && _currentMode != TaskTrackerMode.Automatic
                                                       && _currentMode != TaskTrackerMode.TaskOnly)
            {
                return;
            }

            // An orphaned task-less running session resumes task-less ONLY in Automatic mode.
            if (wasNoTask && _currentMode != TaskTrackerMode.Automatic)
            {
                return;
            }

            // Never auto-resume when the site has disabled tracking.
            if (IsTrackingDisabledFromSite())
            {
                _loggingManager.Info(
                    "[TaskTracker] CrashRecovery: auto-resume skipped — tracking is disabled from the site.");
                return;
            }

            // Day-finish gate: a finished day must not be resumed.
            if (_inMemoryDb?.TimeSummaryAppEntity?.FinishDateTimeEntity != null)
            {
                _loggingManager.Info(
                    "[TaskTracker] CrashRecovery: auto-resume skipped — day finished; dropping stale recovery (Play or next timesheet day resumes normally).");
                _pendingRecoveryTaskId = null;
                _pendingRecoveryIsNoTaskSession = false;
                _pendingRecoveryProjectId = null;
                _pendingRecoveryActivityTypeId = null;
                _pendingRecoveryLastPersistedUtc = null;
                return;
            }

            // Only the first caller that passes all gates flips 0 to 1 and schedules the resume.
            // Later callers return until the flag is reset when a fixed break defers the attempt.
            if (Interlocked.CompareExchange(ref _autoResumeAttempted, 1, 0) != 0)
            {
                return;
            }

            _loggingManager.Info(
                $"[TaskTracker] CrashRecovery: scheduling auto-resume. taskId={taskId ?? "(null)"} isNoTask={wasNoTask} projectId={projectId ?? "(null)"} activityId={activityId ?? "(null)"} mode={_currentMode}");
            // Fire-and-forget. AutoResumeRecoveredTaskAsync catches and logs all exceptions
            // itself.
            _ = AutoResumeRecoveredTaskAsync(taskId, projectId, activityId, recoveredLastPersistedUtc);
        }

        /// <summary>
        /// The order matters. First it waits for break timings, then checks for a break, then the
        /// shift day, then a finished day, then the lock. Only after that are the pending fields
        /// cleared and the session started.
        /// </summary>
        private async Task AutoResumeRecoveredTaskAsync(
            string taskId,
            string projectId,
            string activityId,
            DateTime? recoveredLastPersistedUtc)
        {
            try
            {
                // Give the fixed-break timings up to 10s to load.
                for (int i = 0; i < 20; i++)
                {
                    if (_inMemoryDb?.FixedBreakTimings != null)
                    {
                        break;
                    }
                    await Task.Delay(500).ConfigureAwait(false);
                }

                // On a fixed break: release the attempt so it is retried on break-end.
                if (IsOnFixedBreakNow())
                {
                    _loggingManager.Info(
                        $"[TaskTracker] CrashRecovery: on fixed break — releasing attempt; will retry on break-end. taskId={taskId ?? "(null)"} projectId={projectId ?? "(null)"}");
                    // The pending fields are kept, so the retry at break-end still has its target.
                    Interlocked.Exchange(ref _autoResumeAttempted, 0);
                    return;
                }

                // A session persisted outside the current shift day is not auto-resumed.
                if (recoveredLastPersistedUtc.HasValue
                    && !IsRecoveredSessionInCurrentShiftDay(recoveredLastPersistedUtc.Value))
                {
                    _loggingManager.Info(
                        $"[TaskTracker] CrashRecovery: recovered session is from a previous shift-day (lastPersistedUtc={recoveredLastPersistedUtc.Value:o}) — closed but NOT auto-resumed (legacy parity). Automatic auto-start / manual pick will begin a fresh session.");
                    _pendingRecoveryTaskId = null;
                    _pendingRecoveryIsNoTaskSession = false;
                    _pendingRecoveryProjectId = null;
                    _pendingRecoveryActivityTypeId = null;
                    _pendingRecoveryLastPersistedUtc = null;
                    return;
                }

                // Checked again because the day may have been finished while the fixed-break wait
                // above was running.
                if (_inMemoryDb?.TimeSummaryAppEntity?.FinishDateTimeEntity != null)
                {
                    _loggingManager.Info(
                        "[TaskTracker] CrashRecovery: auto-resume aborted — day finished during settle; dropping stale recovery.");
                    _pendingRecoveryTaskId = null;
                    _pendingRecoveryIsNoTaskSession = false;
                    _pendingRecoveryProjectId = null;
                    _pendingRecoveryActivityTypeId = null;
                    _pendingRecoveryLastPersistedUtc = null;
                    return;
                }

                // Starting Manual/Automatic tracking while the workstation is locked
                // would open work that nobody closes; stash the recovered target and
                // let the unlock path start it.
                var lockedNow = _currentMode == TaskTrackerMode.Manual || _currentMode == TaskTrackerMode.Automatic;
                if (lockedNow)
                {
                    lockedNow = await IsWorkstationLockedNowAsync().ConfigureAwait(false);
                }
                if (lockedNow)
                {
                    // This must be read before the field is cleared two lines below. The method
                    // has no task-less parameter of its own.
                    var wasNoTaskSession = _pendingRecoveryIsNoTaskSession;
                    _pendingRecoveryTaskId = null;
                    _pendingRecoveryIsNoTaskSession = false;
                    _pendingRecoveryProjectId = null;
                    _pendingRecoveryActivityTypeId = null;
                    _pendingRecoveryLastPersistedUtc = null;
                    StashResumeForUnlock(taskId, projectId, activityId, wasNoTaskSession,
                        "crash-recovery-started-while-locked");
                    return;
                }

                // Cleared before starting, so a TryAutoResumeRecoveredTask call during the start
                // finds nothing pending.
                _pendingRecoveryTaskId = null;
                _pendingRecoveryIsNoTaskSession = false;
                _pendingRecoveryProjectId = null;
                _pendingRecoveryActivityTypeId = null;
                _pendingRecoveryLastPersistedUtc = null;

                var current = (ITaskTrackerMemory)_inMemoryDb;

                // A session that already exists and is not idle is stopped before
                // the recovered one is started.
                if (current.CurrentTaskSession != null
                    && current.CurrentTaskSession.State != TaskSessionState.Idle)
                {
                    _loggingManager.Info(
                        $"[TaskTracker] CrashRecovery: auto-resume superseding existing session state={current.CurrentTaskSession.State} taskId={current.CurrentTaskSession.TaskId ?? "(null)"}");
                    await StopAsync(reason: "CrashRecoveryResume").ConfigureAwait(false);
                }

                // A project id takes precedence over a task id here. An unknown project abandons
                // the resume, while an activity no longer under the project only drops the
                // activity.
                if (!string.IsNullOrEmpty(projectId))
                {
                    if (!ProjectExistsInCache(projectId))
                    {
                        _loggingManager.Warn(
                            $"[TaskTracker] CrashRecovery: project {projectId} not found in cache — skipping auto-resume.");
                        return;
                    }

                    if (!string.IsNullOrEmpty(activityId) && !ProjectHasActivityInCache(projectId, activityId))
                    {
                        _loggingManager.Info(
                            $"[TaskTracker] CrashRecovery: activity {activityId} no longer mapped to project {projectId} — resuming project-only.");
                        activityId = null;
                    }

                    _loggingManager.Info(
                        $"[TaskTracker] CrashRecovery: auto-resuming project session. projectId={projectId} activityId={activityId ?? "(null)"} mode={_currentMode}");
                    await StartOnProjectAsync(projectId: projectId, activityTypeId: activityId).ConfigureAwait(false);
                    return;
                }

                // Only refuse when the cache is populated and the task isn't in it.
                if (!string.IsNullOrEmpty(taskId)
                    && IsTaskCacheReady()
                    && !TaskExistsInCache(taskId))
                {
                    _loggingManager.Warn(
                        $"[TaskTracker] CrashRecovery: task {taskId} not found in cache (archived/unassigned) — skipping auto-resume so no task-less Working session is opened.");
                    return;
                }

                _loggingManager.Info(
                    $"[TaskTracker] CrashRecovery: auto-resuming session. taskId={taskId ?? "(null)"} mode={_currentMode}");
                await StartAsync(taskId: taskId).ConfigureAwait(false);
            }
            catch (Exception ex) { _loggingManager.Error(ex, nameof(AutoResumeRecoveredTaskAsync), nameof(TaskTrackerService)); }
        }

        /// <summary>
        /// The shift day comes from the calendar service and WorkHours. If either resolved date is
        /// missing, or the lookup throws, the check falls back to comparing UTC calendar dates,
        /// which ignores any shift boundary.
        /// </summary>
        private bool IsRecoveredSessionInCurrentShiftDay(DateTime recoveredLastPersistedUtc)
        {
            var utc = DateTime.SpecifyKind(recoveredLastPersistedUtc, DateTimeKind.Utc);
            var nowUtc = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;

            try
            {
                var config = _inMemoryDb?.TrackerConfigFromServer?.WorkHours;
                // The calendar service is resolved from the container on every call.
                var calendar = ApplicationUnityConfig.UnityContainer.Resolve<IDateCalendarService>();
                var shiftDay = calendar.GetTimeSheetDateBasedOnTime(config, new ConfigComponent.Models.ApplicationDateTimeEntity(nowUtc));
                var recoveredDay = calendar.GetTimeSheetDateBasedOnTime(config, new ConfigComponent.Models.ApplicationDateTimeEntity(utc));

                if (shiftDay?.RunningDate != null && recoveredDay?.RunningDate != null)
                {
                    return shiftDay.RunningDate.Date == recoveredDay.RunningDate.Date;
                }
                return utc.Date == nowUtc.Date;
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, nameof(IsRecoveredSessionInCurrentShiftDay), nameof(TaskTrackerService));
                // The innermost catch returns true, so an unexpected failure here counts as the
                // current shift day.
                try { return utc.Date == nowUtc.Date; } catch { return true; }
            }
        }

        /// <summary>
        /// Exception-safe task-id existence check against the cached project list.
        /// Returns false when unknown.
        /// </summary>
        private bool TaskExistsInCache(string taskId)
        {
            if (string.IsNullOrEmpty(taskId)) return false;
            try
            {
                var projects = _taskCacheService.GetProjects();
                if (projects == null) return false;
                foreach (var p in projects)
                {
                    if (p?.Tasks == null) continue;
                    foreach (var t in p.Tasks)
                    {
                        if (t != null && t.Id == taskId) return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns true when <paramref name="projectId"/> is present in the cached project list.
        /// Exception-safe: returns false (not crash) when the cache is unavailable or missing the entry.
        /// </summary>
        private bool ProjectExistsInCache(string projectId)
        {
            if (string.IsNullOrEmpty(projectId)) return false;
            try
            {
                var projects = _taskCacheService.GetProjects();
                if (projects == null) return false;
                foreach (var p in projects)
                {
                    if (p != null && p.Id == projectId) return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Resolves an activity id to its parent project id by scanning the cached project list.
        /// Returns null when the activity isn't found in the cache.
        /// </summary>
        private string FindProjectIdForActivityInCache(string activityId)
        {
            if (string.IsNullOrEmpty(activityId)) return null;
            try
            {
                var projects = _taskCacheService.GetProjects();
                if (projects == null) return null;
                foreach (var p in projects)
                {
                    if (p?.Activities == null) continue;
                    foreach (var a in p.Activities)
                    {
                        if (a != null && a.Id == activityId) return p.Id;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns true when <paramref name="projectId"/> exists in the cache AND its Activities
        /// collection contains <paramref name="activityId"/>. Used to verify the recovered
        /// (project, activity) pair is still valid before resuming.
        /// </summary>
        private bool ProjectHasActivityInCache(string projectId, string activityId)
        {
            if (string.IsNullOrEmpty(projectId) || string.IsNullOrEmpty(activityId)) return false;
            try
            {
                var projects = _taskCacheService.GetProjects();
                if (projects == null) return false;
                foreach (var p in projects)
                {
                    if (p == null || p.Id != projectId) continue;
                    if (p.Activities == null) return false;
                    foreach (var a in p.Activities)
                    {
                        if (a != null && a.Id == activityId) return true;
                    }
                    return false;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Invoked when the time summary's FinishDateTimeEntity changes. When the day
        /// is finished, cancels any deferred resume and stops the active task session.
        /// </summary>
        private async Task OnDayFinishedAsync()
        {
            try
            {
                if (_inMemoryDb?.TimeSummaryAppEntity?.FinishDateTimeEntity == null)
                {
                    return;
                }

                // The web-origin flag is one-shot: it is cleared on read, so the next finish is
                // treated as local unless the flag is set again. Only a web-originated finish
                // passes markPaused.
                var webOriginated = _webOriginatedDayFinish;
                _webOriginatedDayFinish = false;

                // Cancel a scheduled resume — the day is over.
                ClearDeferredResume();

                // Day finished — stop any active session, regardless of mode.
                if (((ITaskTrackerMemory)_inMemoryDb)?.CurrentTaskSession == null)
                {
                    _loggingManager?.Info("[TaskTracker] DayFinish: no active session to stop.");
                    return;
                }

                _loggingManager?.Info("[TaskTracker] DayFinish: stopping active session.");
                await StopInternalAsync(
                    reason: "DayFinish",
                    markPaused: webOriginated,
                    eventReason: TaskPauseReason.DayFinished).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _loggingManager?.Error(ex, nameof(OnDayFinishedAsync), nameof(TaskTrackerService));
            }
        }

        /// <summary>
        /// Resolves the (TaskId, ProjectAreaId, ActivityTypeId) tuple to attribute a
        /// FixedBreak to. Prefers the tuple captured when the break fired, falling back
        /// to the auto-resume captures. A task-less session attributes its breaks
        /// task-less, and a task tuple carries no project/activity.
        /// </summary>
        private void ResolveFixedBreakAttribution(out string taskId, out string projectId, out string activityId)
        {
            taskId = null;
            projectId = null;
            activityId = null;
            try
            {
                // A task-less session attributes its breaks TASK-LESS.
                if (_fixedBreakResumeWasNoTask)
                {
                    return;
                }

                taskId = !string.IsNullOrEmpty(_fixedBreakResumeTaskId)
                    ? _fixedBreakResumeTaskId
                    : _autoResumeTaskIdAfterBreak;
                projectId = !string.IsNullOrEmpty(_fixedBreakResumeProjectId)
                    ? _fixedBreakResumeProjectId
                    : _autoResumeProjectIdAfterBreak;
                activityId = !string.IsNullOrEmpty(_fixedBreakResumeActivityTypeId)
                    ? _fixedBreakResumeActivityTypeId
                    : _autoResumeActivityTypeIdAfterBreak;

                // A task tuple's project/activity must not ride along.
                if (!string.IsNullOrEmpty(taskId))
                {
                    projectId = null;
                    activityId = null;
                }
            }
            catch (Exception ex)
            {
                _loggingManager?.Error(ex, nameof(ResolveFixedBreakAttribution), nameof(TaskTrackerService));
                taskId = null;
                projectId = null;
                activityId = null;
            }
        }

        // ── Break-end emission ──
        //
        // Emits the Break span of the open break block at break-end. The end is
        // clamped to the scheduled break end; the open-block state is cleared
        // whether or not the emit succeeded.
        private void EmitFixedBreakSpanToEtt()
        {
            if (!_fixedBreakEttSessionId.HasValue || !_fixedBreakEttStartUtc.HasValue)
            {
                return;
            }
            try
            {
                var startUtc = _fixedBreakEttStartUtc.Value;
                var nowUtc = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
                // Clamp: end = min(now, scheduled end).
                var endUtc = _fixedBreakEttScheduledEndUtc.GetValueOrDefault(nowUtc);
                if (endUtc > nowUtc) endUtc = nowUtc;
                // A zero or negative span emits nothing, but the finally block still clears the
                // block.
                if (endUtc <= startUtc)
                {
                    return;
                }
                // The cast truncates, so 59.9 s becomes 59.
                var seconds = (int)(endUtc - startUtc).TotalSeconds;
                _loggingManager.Info($"[TaskTracker] FixedBreak ended — emitting Break span to ETT. "
                    + $"sessionId={_fixedBreakEttSessionId} start={startUtc:O} end={endUtc:O} sec={seconds} "
                    + $"taskId={_fixedBreakEttTaskId ?? "(null)"} projectId={_fixedBreakEttProjectId ?? "(null)"} activityId={_fixedBreakEttActivityTypeId ?? "(null)"}");

                // If the Pause anchor was never emitted, synthesise it so the
                // session gets its Pause+Stop pair.
                if (!_fixedBreakEttPauseEmitted)
                {
                    _loggingManager.Info("[TaskTracker] FixedBreak close found no opening Pause on record (process restarted mid-break?) — emitting the Pause+Stop pair.");
                    _batchSync.Enqueue(new TaskLogAppEntity
                    {
                        SessionId = _fixedBreakEttSessionId.Value,
                        TaskId = _fixedBreakEttTaskId,
                        ProjectAreaId = _fixedBreakEttProjectId,
                        ActivityTypeId = _fixedBreakEttActivityTypeId,
                        Type = TaskEventType.Pause,
                        OccurredUtc = startUtc,
                        Reason = TaskPauseReason.FixedBreak,
                        TrackerMode = _currentMode,
                        AccumulatedSeconds = 0,
                        RecordType = TaskRecordType.Break,
                        TimeSheetDate = _inMemoryDb?.TimeSummaryAppEntity?.TimeSheetDate?.RunningDateTime.Date
                    }, applyTimeOffset: true);
                }

                // Enqueue the Stop with the break span through the batch sync.
                _batchSync.Enqueue(new TaskLogAppEntity
                {
                    SessionId = _fixedBreakEttSessionId.Value,
                    TaskId = _fixedBreakEttTaskId,
                    ProjectAreaId = _fixedBreakEttProjectId,
                    ActivityTypeId = _fixedBreakEttActivityTypeId,
                    Type = TaskEventType.Stop,
                    OccurredUtc = endUtc,
                    Reason = TaskPauseReason.FixedBreak,
                    TrackerMode = _currentMode,
                    AccumulatedSeconds = seconds,
                    RecordType = TaskRecordType.Break,
                }, applyTimeOffset: true);
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, nameof(EmitFixedBreakSpanToEtt), nameof(TaskTrackerService));
            }
            finally
            {
                if (_fixedBreakEttSessionId.HasValue)
                {
                    // This runs before the clear below because it needs the session id.
                    RemoveNonSessionBlockTouch(_fixedBreakEttSessionId.Value, TaskLogBlockOwner.FixedBreak, "fixed break ended");
                }

                // Clear the open-block state REGARDLESS of whether the emit succeeded.
                _fixedBreakEttSessionId = null;
                _fixedBreakEttTaskId = null;
                _fixedBreakEttProjectId = null;
                _fixedBreakEttActivityTypeId = null;
                _fixedBreakEttStartUtc = null;
                _fixedBreakEttScheduledEndUtc = null;
                _fixedBreakEttPauseEmitted = false;
            }
        }
    }
}
