/*
 * Ties task sessions to break state. It reacts to BreakInTime changes on the in-memory break
 * record. An opened break becomes either a user-break pause, which enqueues a Pause event, or an
 * idle auto-stop that remembers its task, project or no-task target; a closed break resumes the
 * pause or restarts that target. HandleFixedBreakChange handles fixed breaks on its own, tracking
 * their start and end edges and capturing the span for ETT, while the break handler, user-break
 * resume and starts all return early during a fixed break. Two guards run across these paths: the
 * web-originated transition window and the one-shot _selfInitiatedBreakChange flag, which is set
 * just before this code closes a break record itself so the change that follows is ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    public partial class TaskTrackerService : ITaskTrackerService
    {
        /// <summary>
        /// Starts the web-originated transition window that OnBreakDetailsChanged checks, so the
        /// next BreakInTime changes inside it are skipped unless they end a user pause's break.
        /// Only Manual and Automatic modes do this, and a null reason is passed on as "BreakRearm".
        /// </summary>
        public void SuppressNextBreakDetailsCascade(string reason)
        {
            if (_currentMode != TaskTrackerMode.Manual && _currentMode != TaskTrackerMode.Automatic)
                return;

            BeginWebOriginatedTransition(reason ?? "BreakRearm");
        }

        /// <summary>
        /// Only BreakInTime changes are handled. The guards run in a fixed order: the
        /// web-originated window (which does not hold back the end of a user pause's break), the
        /// one-shot self-initiated flag, then the fixed break. A set BreakInTime opens a break: it
        /// becomes a user-break pause or an idle auto-stop. A cleared BreakInTime closes one: it
        /// resumes a user pause or restarts the remembered target.
        /// </summary>
        private void OnBreakDetailsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "BreakInTime")
                return;

            // True when the break record is missing or its BreakInTime is cleared while the
            // session is UserPaused. Letting this case through the window means a user pause can
            // still be resumed even right after a web-originated transition.
            var userPauseEnds = _inMemoryDb.TimeBreakDetailsAppEntity?.BreakInTime == null
                                && ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession?.State == TaskSessionState.UserPaused;
            if (IsWithinWebOriginatedTransition() && !userPauseEnds)
            {
                _loggingManager.Info("[TaskTracker] OnBreakDetailsChanged: suppressed (web-originated transition window).");
                return;
            }

            // Consumed once: ResumeFromUserBreak and StartInternalAsync set it just before they
            // close the break record themselves, so the change their own call triggers is
            // swallowed here and the next change is handled normally.
            if (_selfInitiatedBreakChange)
            {
                _selfInitiatedBreakChange = false;
                return;
            }

            // During a fixed break, HandleFixedBreakChange owns the session, so break-record
            // changes are ignored here.
            if (IsOnFixedBreakNow())
                return;

            TimeBreakDetailsAppEntity timeBreakDetails = _inMemoryDb.TimeBreakDetailsAppEntity;
            if (timeBreakDetails == null)
                return;

            var mem = (ITaskTrackerMemory)_inMemoryDb;

            if (timeBreakDetails.BreakInTime.HasValue)
            {
                var sessionSnapshot = mem.CurrentTaskSession;
                if (sessionSnapshot == null)
                    return;

                var stateNow = sessionSnapshot.State;
                // Only a Running or NoTaskRunning session is paused or auto-stopped; a session in
                // any other state is left untouched by an opened break.
                if (stateNow != TaskSessionState.Running && stateNow != TaskSessionState.NoTaskRunning)
                    return;

                // An idle start still recorded for this session, or a completed idle cycle on the
                // idle log, marks the break as idle-driven, which skips the user-break branch and
                // goes straight to auto-stop.
                var weAutoStoppedFromIdleFlow = _idleStartedUtcForSession.HasValue ||
                                                (_inMemoryDb.IdleConstructionIdleLogEntity?.CompletedIdleCycle ?? false);

                if (!weAutoStoppedFromIdleFlow)
                {
                    var currentActivity = _dayActivitySummaryService.GetTheMostRecentActivity();
                    // A user break is recognised from the most recent activity: it must be a Break
                    // and carry either a reason id or reason text. For example, a Break with a
                    // null BreakReasonId and an empty BreakReason falls through to the auto-stop
                    // below.
                    if (currentActivity != null &&
                        currentActivity.TrackerStatus == TrackerStatusEnum.Break &&
                        (currentActivity.BreakReasonId != null || !string.IsNullOrEmpty(currentActivity.BreakReason)))
                    {
                        var reasonName = string.IsNullOrWhiteSpace(currentActivity.BreakReason) ? null : currentActivity.BreakReason.Trim();
                        var comment = string.IsNullOrWhiteSpace(currentActivity.UserComments) ? null : currentActivity.UserComments.Trim();
                        var breakQaJson = currentActivity.BreakQuestionAndAnswerJson;
                        var isWorking = ResolveBreakReasonIsWorking(currentActivity.BreakReasonId);

                        EmitUserBreakPauseToEtt(sessionSnapshot, reasonName, comment, breakQaJson, isWorking);
                        // Opened after the pause is emitted, so further BreakInTime changes inside
                        // the window do not re-enter this handler, except the cleared BreakInTime
                        // that ends this very user pause.
                        BeginWebOriginatedTransition("UserInitiatedBreakPause");
                        return;
                    }
                }

                // Remembers what to restart once the break closes. Session TaskId "", ProjectId
                // "P1", ActivityTypeId "A" stores project "P1" and activity "A"; with no task and
                // no project, the no-task flag is set only in Automatic mode. In Manual mode that
                // last case leaves nothing pending, so no restart follows.
                _autoResumeTaskIdAfterBreak = sessionSnapshot.TaskId;
                _autoResumeIsNoTaskSession = string.IsNullOrEmpty(sessionSnapshot.TaskId)
                                             && string.IsNullOrEmpty(sessionSnapshot.ProjectId)
                                             && _currentMode == TaskTrackerMode.Automatic;
                _autoResumeProjectIdAfterBreak = string.IsNullOrEmpty(sessionSnapshot.TaskId)
                                                  ? sessionSnapshot.ProjectId
                                                  : null;
                _autoResumeActivityTypeIdAfterBreak = string.IsNullOrEmpty(sessionSnapshot.TaskId)
                                                      ? sessionSnapshot.ActivityTypeId
                                                      : null;

                _loggingManager.Info("[TaskTracker] Idle-driven break detected — auto-stopping task. taskId="
                                     + (_autoResumeTaskIdAfterBreak ?? "(null)")
                                     + " isNoTask=" + _autoResumeIsNoTaskSession
                                     + " projectId=" + (_autoResumeProjectIdAfterBreak ?? "(null)")
                                     + " activityId=" + (_autoResumeActivityTypeIdAfterBreak ?? "(null)"));

                // Fire-and-forget stop; the remembered target above is kept for the closing branch
                // below.
                _ = StopAsync("IdleBreak");
                return;
            }

            var session = mem.CurrentTaskSession;

            // A cleared BreakInTime on a user-paused session resumes it as not user-initiated, so
            // the break record is not closed again and the "start working" prompt still holds the
            // session paused.
            if (session != null && session.State == TaskSessionState.UserPaused)
            {
                ResumeFromUserBreak("TaskTracker:BreakRecordClosed", userInitiated: false);
                return;
            }

            // Any one of these marks a pending restart; an activity type id alone does not.
            var hasPending = !string.IsNullOrEmpty(_autoResumeTaskIdAfterBreak)
                             || _autoResumeIsNoTaskSession
                             || !string.IsNullOrEmpty(_autoResumeProjectIdAfterBreak);
            if (!hasPending)
                return;

            // While the idle period is still open, the pending target is kept for a later change
            // instead of restarting now.
            var idleStillOpen = _idleStartedUtcForSession.HasValue;
            if (idleStillOpen)
                return;

            var resumeTaskId = _autoResumeTaskIdAfterBreak;
            var resumeProjectId = _autoResumeProjectIdAfterBreak;
            var resumeActivityTypeId = _autoResumeActivityTypeIdAfterBreak;

            // Cleared before the restart is started, so a repeated BreakInTime change cannot
            // restart the same target twice.
            _autoResumeTaskIdAfterBreak = null;
            _autoResumeIsNoTaskSession = false;
            _autoResumeProjectIdAfterBreak = null;
            _autoResumeActivityTypeIdAfterBreak = null;

            // A project id is only stored when the task id was empty, so at most one branch has a
            // target. A no-task restart reaches StartAsync with a null or empty id, which gives a
            // NoTaskRunning session.
            if (!string.IsNullOrEmpty(resumeProjectId))
            {
                _loggingManager.Info("[TaskTracker] Idle-driven break ended — auto-restarting project session. projectId="
                                     + resumeProjectId + " activityId=" + (resumeActivityTypeId ?? "(null)"));
                _ = StartOnProjectAsync(resumeProjectId, resumeActivityTypeId);
            }
            else
            {
                _loggingManager.Info("[TaskTracker] Idle-driven break ended — auto-restarting task. taskId="
                                     + (resumeTaskId ?? "(null)"));
                _ = StartAsync(resumeTaskId);
            }
        }
        /// <summary>
        /// Enqueues a Pause(UserBreak) event carrying reason, comment, Q&amp;A JSON and working
        /// flag, stamps the pause time, then moves the session from the state read before marking
        /// to UserPaused. Failures are logged and swallowed, so the caller still opens its
        /// transition window.
        /// </summary>
        private void EmitUserBreakPauseToEtt(TaskSessionAppEntity session, string reasonName, string comment, string breakQuestionAnswersJson, bool? isWorkingReason = null)
        {
            try
            {
                _loggingManager.Info("[TaskTracker] User-initiated break detected — emitting Pause(UserBreak) to ETT. sessionId="
                                     + session.SessionId
                                     + " taskId=" + (session.TaskId ?? "(null)")
                                     + " reason=" + (reasonName ?? "(null)")
                                     + " comment=" + (comment ?? "(null)")
                                     + " isWorkingReason=" + (isWorkingReason?.ToString() ?? "(null)"));
                var fromState = session.State;
                EnqueueEvent(TaskEventType.Pause, TaskPauseReason.UserBreak, true, null, null,
                             reasonName, comment, breakQuestionAnswersJson, isWorkingReason);
                MarkSessionPaused(session);
                TransitionSession(fromState, TaskSessionState.UserPaused);
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "EmitUserBreakPauseToEtt", "TaskTrackerService");
            }
        }

        /// <summary>
        /// True while the agent is parked on the "Would you like to start working?" prompt.
        /// </summary>
        private bool IsAwaitingUserStartConfirmation()
        {
            try
            {
                // Resolved from the Unity container on every call; a failed resolve or read is
                // logged and treated as not awaiting.
                var trackingVm = Unity.UnityContainerExtensions.Resolve<CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels.ITrackingRepresentationViewModel>(ApplicationUnityConfig.UnityContainer);
                return trackingVm != null && trackingVm.ResumeAfterAPeriodCommandActive;
            }
            catch (Exception ex)
            {
                _loggingManager?.Error(ex, "IsAwaitingUserStartConfirmation", "TaskTrackerService");
                return false;
            }
        }

        /// <summary>
        /// Clears the view model's resume-option chip selection. A null view model is a no-op, and
        /// any failure is logged and swallowed.
        /// </summary>
        private void ResetResumeChipSelection(string reason)
        {
            try
            {
                var trackingVm = Unity.UnityContainerExtensions.Resolve<CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels.ITrackingRepresentationViewModel>(ApplicationUnityConfig.UnityContainer);
                if (trackingVm == null)
                    return;
                trackingVm.ResetResumeChipSelection();
                _loggingManager.Info("[TaskTracker] Resume-option chip selection reset for a new break. reason=" + reason);
            }
            catch (Exception ex)
            {
                _loggingManager?.Error(ex, "ResetResumeChipSelection", "TaskTrackerService");
            }
        }

        /// <summary>
        /// Returns true only when a resume was actually emitted. It refuses when there is no
        /// UserPaused session or a fixed break is on. For non-user callers, it also refuses while
        /// the "start working" prompt is showing.
        /// </summary>
        private bool ResumeFromUserBreak(string reason, bool userInitiated)
        {
            var mem = (ITaskTrackerMemory)_inMemoryDb;
            var session = mem.CurrentTaskSession;
            if (session == null || session.State != TaskSessionState.UserPaused)
                return false;
            // The fixed break is on the air: the resume belongs to the fixed-break lifecycle.
            if (IsOnFixedBreakNow())
            {
                return false;
            }
            // Only automatic paths wait for the prompt; a user-initiated resume goes ahead even
            // while it is showing.
            if (!userInitiated && IsAwaitingUserStartConfirmation())
            {
                _loggingManager.Info("[TaskTracker] Break record closed while the agent is parked on \"Would you like to start working?\" (ResumeAfterAPeriodCommandActive) - NOT resuming the task session; it stays UserPaused until the user actually starts working. sessionId="
                                     + session.SessionId);
                return false;
            }
            if (userInitiated)
            {
                var tbad = _inMemoryDb.TimeBreakDetailsAppEntity;
                // Only an open break record (in-time set, no out-time) is closed. The flag is set
                // first so OnBreakDetailsChanged ignores the change this call causes. It is reset
                // if the call throws, so a later, unrelated change is not swallowed.
                if (tbad != null && tbad.BreakInTime.HasValue && !tbad.BreakOutTime.HasValue)
                {
                    try
                    {
                        _selfInitiatedBreakChange = true;
                        _dayActivitySummaryService.ResumeAsync(forceEarlyResume: false, _applicationDateTimeService.GetCurrentUtcDateTime(), reason);
                    }
                    catch (Exception ex)
                    {
                        _selfInitiatedBreakChange = false;
                        _loggingManager.Error(ex, "ResumeFromUserBreak:CloseBreakRecord", "TaskTrackerService");
                    }
                }
            }
            // The window is opened after the Resume event so break-record changes that follow this
            // resume are not handled as a new break or resume.
            EmitUserBreakResumeToEtt(session);
            BeginWebOriginatedTransition("UserInitiatedBreakResume");
            _loggingManager.Info("[TaskTracker] Resumed from user break ("
                                 + reason
                                 + ", userInitiated="
                                 + userInitiated
                                 + "). sessionId=" + session.SessionId
                                 + " taskId=" + (session.TaskId ?? "(null)"));
            return true;
        }

        private void EmitUserBreakResumeToEtt(TaskSessionAppEntity session)
        {
            try
            {
                _loggingManager.Info("[TaskTracker] User-initiated break ended — emitting Resume to ETT. sessionId="
                                     + session.SessionId
                                     + " taskId=" + (session.TaskId ?? "(null)"));
                EnqueueEvent(TaskEventType.Resume, userInitiated: true);
                MarkSessionResumed(session);
                // The target state follows the task id: an empty or null id gives NoTaskRunning,
                // otherwise Running.
                var toState = string.IsNullOrEmpty(session.TaskId)
                    ? TaskSessionState.NoTaskRunning
                    : TaskSessionState.Running;
                TransitionSession(TaskSessionState.UserPaused, toState);

                // Mirror StartInternalAsync's StartTracking call so the status bar reflects the resumed task.
                try
                {
                    _activityController.StartTracking(true, _applicationDateTimeService.GetCurrentUtcDateTime(), "TaskTracker:ResumeFromBreak");
                }
                catch (Exception ex)
                {
                    _loggingManager.Error(ex, "EmitUserBreakResumeToEtt:StartTracking", "TaskTrackerService");
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "EmitUserBreakResumeToEtt", "TaskTrackerService");
            }
        }

        /// <summary>
        /// Detects fixed-break start and end edges, captures the break span for ETT once per break,
        /// and arms the resume when the break ends.
        /// </summary>
        private void HandleFixedBreakChange()
        {
            var mem = (ITaskTrackerMemory)_inMemoryDb;

            // Once the in-memory flag has been seen true, a later false is trusted. Before that, a
            // false or missing flag falls back to IsOnFixedBreakNow, so the scheduled timings
            // decide.
            var flag = ReadIsCurrentlyOnFixedBreakFlag();
            if (flag == true)
                _fixedBreakFlagEverTrue = true;

            bool onFixedBreak;
            if (flag == true)
                onFixedBreak = true;
            else if (flag == false && _fixedBreakFlagEverTrue)
                onFixedBreak = false;
            else
                onFixedBreak = IsOnFixedBreakNow();

            // Edges are measured against the value from the previous call; _wasOnFixedBreak is
            // updated on every call.
            var startedNow = onFixedBreak && !_wasOnFixedBreak;
            var endedNow = !onFixedBreak && _wasOnFixedBreak;
            _wasOnFixedBreak = onFixedBreak;

            if (onFixedBreak)
            {
                if (startedNow)
                {
                    // The task tracker window is surfaced only on the starting edge, not on every
                    // repeat call during the break.
                    SurfaceTaskTrackerWindowForFixedBreak();
                }

                var currentSessionSnap = mem.CurrentTaskSession;
                // Any session other than Idle or FixedBreakPaused counts as live. Its resume
                // target is chosen in order: task id, then project with activity type, then the
                // no-task flag, which is used only in Automatic mode.
                var sessionWasRunningOrNoTask = currentSessionSnap != null &&
                                                currentSessionSnap.State != TaskSessionState.Idle &&
                                                currentSessionSnap.State != TaskSessionState.FixedBreakPaused;
                if (sessionWasRunningOrNoTask)
                {
                    if (!string.IsNullOrEmpty(currentSessionSnap.TaskId))
                    {
                        _fixedBreakResumeTaskId = currentSessionSnap.TaskId;
                    }
                    else if (!string.IsNullOrEmpty(currentSessionSnap.ProjectId))
                    {
                        _fixedBreakResumeProjectId = currentSessionSnap.ProjectId;
                        _fixedBreakResumeActivityTypeId = currentSessionSnap.ActivityTypeId;
                    }
                    else if (_currentMode == TaskTrackerMode.Automatic)
                    {
                        _fixedBreakResumeWasNoTask = true;
                    }
                }

                // The span is opened only while no ETT session id is held, so repeat calls during
                // the same break skip it. A live session lends its id and attribution; otherwise a
                // fresh Guid and ResolveFixedBreakAttribution are used.
                if (!_fixedBreakEttSessionId.HasValue)
                {
                    _fixedBreakEttSessionId = sessionWasRunningOrNoTask
                        ? currentSessionSnap.SessionId
                        : Guid.NewGuid();
                    if (sessionWasRunningOrNoTask)
                    {
                        _fixedBreakEttTaskId = currentSessionSnap.TaskId;
                        _fixedBreakEttProjectId = currentSessionSnap.ProjectId;
                        _fixedBreakEttActivityTypeId = currentSessionSnap.ActivityTypeId;
                    }
                    else
                    {
                        ResolveFixedBreakAttribution(out var aTask, out var aProject, out var aActivity);
                        _fixedBreakEttTaskId = aTask;
                        _fixedBreakEttProjectId = aProject;
                        _fixedBreakEttActivityTypeId = aActivity;
                    }
                    // The start falls back to the current time when no scheduled start is known;
                    // the scheduled end may stay null.
                    _fixedBreakEttStartUtc = _inMemoryDb.FixedBreakTimings?.BreakStartTimeInUtc?.RunningDateTime
                                            ?? _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
                    _fixedBreakEttScheduledEndUtc = _inMemoryDb.FixedBreakTimings?.BreakEndTimeInUtc?.RunningDateTime;

                    if (sessionWasRunningOrNoTask)
                    {
                        _loggingManager.Info("[TaskTracker] FixedBreak started — stopping session. taskId="
                                             + (currentSessionSnap.TaskId ?? "(null)")
                                             + " projectId=" + (currentSessionSnap.ProjectId ?? "(null)")
                                             + " activityId=" + (currentSessionSnap.ActivityTypeId ?? "(null)"));
                    }
                    else
                    {
                        _loggingManager.Info("[TaskTracker] FixedBreak started with NO running session "
                                             + "(already stopped by a lock / preceding break) — capturing "
                                             + "the span on a synthetic session so the fixed break still "
                                             + "reports to ETT as Break, not Offline.");
                    }

                    // Fire-and-forget; the flag tells the block opener whether a live session was
                    // there to stop.
                    _ = OpenFixedBreakBlockAsync(sessionWasRunningOrNoTask);
                }
            }
            else if (endedNow)
            {
                // Runs only on the ending edge: the span is reported first, then the resume is
                // armed.
                EmitFixedBreakSpanToEtt();
                ArmFixedBreakResume();
            }
        }

        /// <summary>
        /// Keeps the first pause time if the session is already marked paused, so repeat pauses do
        /// not move it.
        /// </summary>
        private void MarkSessionPaused(TaskSessionAppEntity session)
        {
            if (session == null)
                return;
            if (session.PausedAtUtc.HasValue)
                return;
            session.PausedAtUtc = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
            PersistCurrentSessionAsync();
        }

        /// <summary>
        /// Adds the paused time to the running total and records a pause segment. Paused at
        /// 10:00:00 and resumed at 10:05:30 adds 5m30s and a 10:00:00–10:05:30 segment. A zero or
        /// negative delta still records the segment but adds nothing.
        /// </summary>
        private void MarkSessionResumed(TaskSessionAppEntity session)
        {
            if (session == null || session.PausedAtUtc == null)
                return;
            var nowDt = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
            var delta = nowDt - session.PausedAtUtc.Value;
            if (delta > TimeSpan.Zero)
                session.TotalPausedDuration += delta;
            (session.PauseSegments ?? (session.PauseSegments = new List<TaskSessionPauseSegment>()))
                .Add(new TaskSessionPauseSegment
                {
                    StartUtc = session.PausedAtUtc.Value,
                    EndUtc = nowDt
                });
            session.PausedAtUtc = null;
            PersistCurrentSessionAsync();
        }

        /// <summary>
        /// First reads IsCurrentlyOnFixedBreak by reflection on the database's runtime type; only a
        /// true value decides. Otherwise the scheduled window is checked against DateTime.UtcNow,
        /// start inclusive and end exclusive. With 12:00–12:30, 12:30 is off break. Errors in
        /// either step are swallowed, and the default is false.
        /// </summary>
        private bool IsOnFixedBreakNow()
        {
            try
            {
                var propInfo = _inMemoryDb.GetType().GetProperty("IsCurrentlyOnFixedBreak");
                if (propInfo != null)
                {
                    var raw = propInfo.GetValue(_inMemoryDb);
                    if (raw is bool fromMethod && fromMethod)
                        return true;
                }
            }
            catch
            {
            }
            try
            {
                var fixedBreakTimings = _inMemoryDb?.FixedBreakTimings;
                DateTime? startUtc = fixedBreakTimings?.BreakStartTimeInUtc?.RunningDateTime;
                DateTime? endUtc   = fixedBreakTimings?.BreakEndTimeInUtc?.RunningDateTime;
                if (startUtc.HasValue && endUtc.HasValue)
                {
                    var now = DateTime.UtcNow;
                    if (now >= startUtc.Value && now < endUtc.Value)
                        return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Tri-state read of the same property: null when it is absent, not a bool, or reading it
        /// throws, which HandleFixedBreakChange treats as unknown.
        /// </summary>
        private bool? ReadIsCurrentlyOnFixedBreakFlag()
        {
            try
            {
                var propInfo = _inMemoryDb.GetType().GetProperty("IsCurrentlyOnFixedBreak");
                if (propInfo != null)
                {
                    var raw = propInfo.GetValue(_inMemoryDb);
                    if (raw is bool flag)
                        return flag;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Applies the same mode, site, fixed-break and shift checks as StartInternalAsync, in that
        /// order, but not the session-state or in-flight checks. An exception from the shift check
        /// is treated as startable.
        /// </summary>
        public bool CanStartNow
        {
            get
            {
                if (_currentMode == TaskTrackerMode.Off)
                    return false;
                if (IsTrackingDisabledFromSite())
                    return false;
                if (IsOnFixedBreakNow())
                    return false;
                try
                {
                    if (!_inMemoryDb.IsThereAnActiveShiftNow(null))
                        return false;
                }
                catch
                {
                    return true;
                }
                return true;
            }
        }

        /// <summary>
        /// allowNoTaskInAnyMode is false here, so a null task id is only accepted in Automatic
        /// mode.
        /// </summary>
        public Task StartAsync(string taskId)
        {
            return StartInternalAsync(taskId, occurredUtcOverride: null, suppressOutboundEvent: false, allowNoTaskInAnyMode: false);
        }

        public Task StartAsync(string taskId, string description)
        {
            return StartInternalAsync(taskId, occurredUtcOverride: null, suppressOutboundEvent: false,
                                      allowNoTaskInAnyMode: false, description: description);
        }

        /// <summary>
        /// Runs cheap checks first, then takes the single-start slot, closes any open non-fixed
        /// break, creates and publishes the session, starts tracking, and persists the session and
        /// pointers.
        /// </summary>
        private async Task StartInternalAsync(string taskId, DateTime? occurredUtcOverride, bool suppressOutboundEvent, bool allowNoTaskInAnyMode, string description = null, string projectId = null, string activityTypeId = null)
        {
            _loggingManager.Info($"[TaskTracker] StartAsync ENTER taskId={taskId ?? "(null)"} mode={_currentMode}.");
            // A start waits until startup recovery has run, so the recovery never takes the new session for one a
            // killed run left open.
            await _recoveryCompletedTcs.Task.ConfigureAwait(false);
            var mem = (ITaskTrackerMemory)_inMemoryDb;

            if (_currentMode == TaskTrackerMode.Off)
            {
                return;
            }

            if (IsTrackingDisabledFromSite())
            {
                _loggingManager.Info($"[TaskTracker] StartAsync ABORTED: tracking is disabled from the site. taskId={taskId ?? "(null)"} mode={_currentMode}.");
                return;
            }

            // Only a null id is rejected outside Automatic mode; an empty string passes and yields
            // a NoTaskRunning session.
            if (taskId == null && _currentMode != TaskTrackerMode.Automatic && !allowNoTaskInAnyMode)
                return;

            // A start is only allowed when there is no session or the current one is Idle.
            if (mem.CurrentTaskSession != null && mem.CurrentTaskSession.State != TaskSessionState.Idle)
            {
                return;
            }

            if (IsOnFixedBreakNow())
            {
                return;
            }

            // Only one start runs at a time. The checks above do not take the slot, so their early
            // returns need no release; the finally below releases it on every later path.
            if (Interlocked.CompareExchange(ref _startInFlight, 1, 0) != 0)
            {
                _loggingManager.Info($"[TaskTracker] StartAsync SKIPPED: another start is already in flight. taskId={taskId ?? "(null)"} mode={_currentMode}.");
                return;
            }
            try
            {
            if (!suppressOutboundEvent)
            {
                // The multi-desktop guard is skipped for web-originated starts, which suppress the
                // outbound event.
                var continueStart = await EnsureSingleDesktopAsync(false).ConfigureAwait(false);
                if (!continueStart)
                {
                    _loggingManager.Info("[TaskTracker] StartAsync aborted by multi-desktop guard.");
                    return;
                }
            }

            InvalidateStaleIdleConfirmationStateOnNewSession("StartAsync");

            // Checked again after taking the slot; without an active shift no session is created.
            if (!_inMemoryDb.IsThereAnActiveShiftNow(null))
            {
                _loggingManager.Info($"[TaskTracker] StartAsync ABORTED: no active shift — Day Breakdown tracking cannot start yet, so the task session is not created either. taskId={taskId ?? "(null)"} mode={_currentMode}. Will retry on next config refresh.");
                return;
            }

            var now = _applicationDateTimeService.GetCurrentUtcDateTime();
            // The override only changes the session start and the event time; Day Breakdown
            // tracking and the break close use the current time.
            var startUtc = occurredUtcOverride ?? now.RunningDateTime;

            try
            {
                var timeBreakDetails = _inMemoryDb.TimeBreakDetailsAppEntity;
                // An open, non-fixed break is closed early before the session exists. The flag
                // makes OnBreakDetailsChanged ignore the change this causes, and any failure is
                // logged and the start continues.
                if (timeBreakDetails != null
                    && timeBreakDetails.BreakInTime.HasValue
                    && !timeBreakDetails.BreakOutTime.HasValue
                    && !IsOnFixedBreakNow())
                {
                    _selfInitiatedBreakChange = true;
                    _dayActivitySummaryService.ResumeAsync(forceEarlyResume: true, now, "TaskTracker:StartFromBreak");
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "StartAsync:CloseOpenBreak", "TaskTrackerService");
            }

            var session = new TaskSessionAppEntity
            {
                TaskId = taskId,
                ProjectId = projectId,
                ActivityTypeId = activityTypeId,
                StartedUtc = startUtc,
                State = string.IsNullOrEmpty(taskId) ? TaskSessionState.NoTaskRunning : TaskSessionState.Running,
                StartedInMode = _currentMode
            };

            // Published before tracking starts and events are sent, so the state checks above see
            // it on any later call.
            mem.CurrentTaskSession = session;

            if (!IsTtCaptureSuppressed)
            {
                try
                {
                    _activityController.StartTracking(true, now, "TaskTracker:Start");
                }
                catch (Exception ex)
                {
                    _loggingManager.Error(ex, "StartAsync:ActivityController.StartTracking", "TaskTrackerService");
                }
            }

            try
            {
                _timeSummaryCalculationEngine.StartTrackingTimeCalculation();
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "StartAsync:StartTrackingTimeCalculation", "TaskTrackerService");
            }

            if (!suppressOutboundEvent)
            {
                // The Start event carries the occurred-time override and the description.
                EnqueueEvent(TaskEventType.Start, null, true, null, occurredUtcOverride, null, description);
            }
            else
            {
                _loggingManager.Info("[TaskTracker] StartAsync: outbound Start event suppressed (web-originated).");
            }
            PersistCurrentSessionAsync();
            // A non-empty task id updates the recent list and the last-task pointer, a project session
            // its project pointer. Otherwise a no-task session is recorded.
            if (!string.IsNullOrEmpty(taskId))
            {
                _taskCacheService.PushRecent(taskId);
                PersistLastTaskPointerAsync(taskId, null, null, startUtc);
            }
            else if (!string.IsNullOrEmpty(projectId))
            {
                PersistLastTaskPointerAsync(null, projectId, activityTypeId, startUtc);
            }
            else
            {
                PersistLastSessionNoTaskAsync();
            }
            ClearRunningElsewhereInfo();

            // Always reported as a transition from Idle, even when there was no session before.
            SessionChanged?.Invoke(this, new TaskSessionChangedEventArgs(
                session, TaskSessionState.Idle, session.State));
            }
            finally
            {
                Interlocked.Exchange(ref _startInFlight, 0);
            }
        }

        /// <summary>
        /// Public stop with no time override and the outbound event enabled.
        /// </summary>
        public Task StopAsync(string reason, TaskPauseReason? eventReason = null)
        {
            return StopInternalAsync(reason, occurredUtcOverride: null, suppressOutboundEvent: false, eventReason: eventReason);
        }
    }
}
