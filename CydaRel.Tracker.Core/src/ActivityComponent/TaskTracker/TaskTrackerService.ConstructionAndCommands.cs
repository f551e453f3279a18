using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Services;
using Unity;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    /// <summary>
    /// Construction, wiring, the ITaskTrackerService members and the helpers the other parts call.
    /// </summary>
    public partial class TaskTrackerService : ITaskTrackerService
    {
        private static readonly TimeSpan HeartbeatPeriod = TimeSpan.FromSeconds(TaskLogWatermarkPolicy.DefaultCadenceSeconds);

        /// <summary>
        /// Break-record changes that follow the tracker's own pause or resume arrive within this window.
        /// </summary>
        private static readonly TimeSpan WebOriginatedTransitionWindow = TimeSpan.FromSeconds(5);

        private readonly ILoggingManager _loggingManager;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ILocalDatabaseService _localDb;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly ITaskCacheService _taskCacheService;
        private readonly ITaskEventBatchSyncService _batchSync;
        private readonly IDayActivitySummaryService _dayActivitySummaryService;
        private readonly IActivityController _activityController;
        private readonly ITimeSummaryCalculationEngine _timeSummaryCalculationEngine;
        private readonly TaskCompletionSource<bool> _recoveryCompletedTcs =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly ConcurrentDictionary<Guid, TaskLogBlockTouchAppEntity> _openBlockTouches =
            new ConcurrentDictionary<Guid, TaskLogBlockTouchAppEntity>();
        private readonly Timer _heartbeatTimer;

        private TaskTrackerMode _currentMode;
        private int _startInFlight;
        private int _autoResumeAttempted;
        private bool _selfInitiatedBreakChange;
        private bool _webOriginatedDayFinish;
        private DateTime? _webOriginatedTransitionUntilUtc;

        private bool _wasOnFixedBreak;
        private bool _fixedBreakFlagEverTrue;
        private bool _fixedBreakEttPauseEmitted;
        private bool _fixedBreakResumeWasNoTask;
        private string _fixedBreakResumeTaskId;
        private string _fixedBreakResumeProjectId;
        private string _fixedBreakResumeActivityTypeId;
        private Guid? _fixedBreakEttSessionId;
        private string _fixedBreakEttTaskId;
        private string _fixedBreakEttProjectId;
        private string _fixedBreakEttActivityTypeId;
        private DateTime? _fixedBreakEttStartUtc;
        private DateTime? _fixedBreakEttScheduledEndUtc;

        private bool _autoResumeIsNoTaskSession;
        private string _autoResumeTaskIdAfterBreak;
        private string _autoResumeProjectIdAfterBreak;
        private string _autoResumeActivityTypeIdAfterBreak;
        private DateTime? _idleStartedUtcForSession;

        private bool _pendingRecoveryIsNoTaskSession;
        private string _pendingRecoveryTaskId;
        private string _pendingRecoveryProjectId;
        private string _pendingRecoveryActivityTypeId;
        private DateTime? _pendingRecoveryLastPersistedUtc;

        private bool _hasDeferredResume;
        private bool _deferredResumeWasNoTask;
        private string _deferredResumeTaskId;
        private string _deferredResumeProjectId;
        private string _deferredResumeActivityTypeId;

        /// <summary>
        /// The other desktop reported running this user's session; while it is null a start goes ahead.
        /// </summary>
        private string _runningElsewhereDeviceName;

        private TimeBreakDetailsAppEntity _observedBreakDetails;
        private TimeSummaryAppEntity _observedTimeSummary;
        private DateTime? _lastTimeSheetDate;

        public TaskTrackerService(ILoggingManager loggingManager, IInMemoryDb inMemoryDb, ILocalDatabaseService localDb,
            IApplicationDateTimeService applicationDateTimeService, ITaskCacheService taskCacheService,
            ITaskEventBatchSyncService batchSync, IDayActivitySummaryService dayActivitySummaryService,
            IActivityController activityController, ITimeSummaryCalculationEngine timeSummaryCalculationEngine)
        {
            _loggingManager = loggingManager;
            _inMemoryDb = inMemoryDb;
            _localDb = localDb;
            _applicationDateTimeService = applicationDateTimeService;
            _taskCacheService = taskCacheService;
            _batchSync = batchSync;
            _dayActivitySummaryService = dayActivitySummaryService;
            _activityController = activityController;
            _timeSummaryCalculationEngine = timeSummaryCalculationEngine;

            RefreshMode();
            if (_inMemoryDb is INotifyPropertyChanged inMemoryDbChanged)
            {
                inMemoryDbChanged.PropertyChanged += OnInMemoryDbPropertyChanged;
            }
            ObserveInMemoryEntities();

            // Recovery waits for the local tables and the signed-in user itself, so it runs in the background.
            _ = RecoverOnStartupAsync();
            _heartbeatTimer = new Timer(OnHeartbeatTick, null, HeartbeatPeriod, HeartbeatPeriod);
        }

        public event EventHandler<TaskSessionChangedEventArgs> SessionChanged;

        public event EventHandler<TaskModeChangedEventArgs> ModeChanged;

        public event EventHandler<TaskSessionRecoveredEventArgs> SessionRecovered;

        public TaskTrackerMode CurrentMode => _currentMode;

        /// <summary>
        /// While the user is logged out of the tracker, a started session does not start activity capture.
        /// </summary>
        private bool IsTtCaptureSuppressed => TaskTrackerCaptureGate.IsUserLoggedOutOfTracker(_inMemoryDb);

        #region ITaskTrackerService

        public async Task StartOnProjectAsync(string projectId, string activityTypeId, string description = null)
        {
            // An activity alone names its project through the cache.
            if (string.IsNullOrEmpty(projectId))
            {
                projectId = FindProjectIdForActivityInCache(activityTypeId);
            }
            if (string.IsNullOrEmpty(projectId) || !CanStartNow)
            {
                return;
            }

            var current = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
            if (current != null && current.State == TaskSessionState.NoTaskRunning && string.IsNullOrEmpty(current.TaskId)
                && current.ProjectId == projectId && current.ActivityTypeId == activityTypeId)
            {
                return;
            }

            var switchedAtUtc = await StopRunningSessionForSwitchAsync("SwitchToProject").ConfigureAwait(false);
            await StartOnProjectInternalAsync(projectId, activityTypeId, switchedAtUtc, description).ConfigureAwait(false);
        }

        public Task StartWithoutTaskAsync(string description = null)
        {
            return StartInternalAsync(null, occurredUtcOverride: null, suppressOutboundEvent: false,
                                      allowNoTaskInAnyMode: true, description: description);
        }

        /// <summary>
        /// A running session of another target is stopped and the task starts at the same instant. The
        /// task already running is left as it is.
        /// </summary>
        public async Task SwitchAsync(string taskId, string description = null)
        {
            if (string.IsNullOrEmpty(taskId) || !CanStartNow)
            {
                return;
            }

            var current = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
            if (current != null && current.State == TaskSessionState.Running && current.TaskId == taskId)
            {
                return;
            }

            var switchedAtUtc = await StopRunningSessionForSwitchAsync("SwitchTask").ConfigureAwait(false);
            await StartInternalAsync(taskId, switchedAtUtc, suppressOutboundEvent: false, allowNoTaskInAnyMode: false,
                                     description: description).ConfigureAwait(false);
        }

        public async Task SwitchToNoTaskAsync(string description = null)
        {
            if (!CanStartNow)
            {
                return;
            }

            var current = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
            if (current != null && current.State == TaskSessionState.NoTaskRunning
                && string.IsNullOrEmpty(current.TaskId) && string.IsNullOrEmpty(current.ProjectId))
            {
                return;
            }

            var switchedAtUtc = await StopRunningSessionForSwitchAsync("SwitchToNoTask").ConfigureAwait(false);
            await StartInternalAsync(null, switchedAtUtc, suppressOutboundEvent: false, allowNoTaskInAnyMode: true,
                                     description: description).ConfigureAwait(false);
        }

        /// <summary>
        /// Reopens a finished day and starts the last target the day marker holds, or a no-task session
        /// when the last session had none.
        /// </summary>
        public async Task ResumeAfterDayFinishAsync(string description = null)
        {
            var current = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
            if (current != null && current.State != TaskSessionState.Idle)
            {
                return;
            }

            var timeSummary = _inMemoryDb?.TimeSummaryAppEntity;
            if (timeSummary?.FinishDateTimeEntity != null)
            {
                _loggingManager.Info("[TaskTracker] ResumeAfterDayFinish: reopening the finished day.");
                timeSummary.FinishDateTimeEntity = null;
            }

            var marker = await ReadDayMarkerRowAsync().ConfigureAwait(false);
            if (marker != null && !marker.LastSessionWasNoTask
                && (!string.IsNullOrEmpty(marker.LastTaskId) || !string.IsNullOrEmpty(marker.LastProjectId)))
            {
                await StartTargetAsync(marker.LastTaskId, marker.LastProjectId, marker.LastActivityTypeId, false, description).ConfigureAwait(false);
                return;
            }

            await StartInternalAsync(null, occurredUtcOverride: null, suppressOutboundEvent: false,
                                     allowNoTaskInAnyMode: true, description: description).ConfigureAwait(false);
        }

        /// <summary>
        /// Only a Running or NoTaskRunning session pauses; any other state is left as it is.
        /// </summary>
        public Task PauseAsync(TaskPauseReason reason)
        {
            try
            {
                var session = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
                if (session == null
                    || (session.State != TaskSessionState.Running && session.State != TaskSessionState.NoTaskRunning))
                {
                    return Task.CompletedTask;
                }

                _loggingManager.Info("[TaskTracker] Pause (" + reason + "). sessionId=" + session.SessionId
                                     + " taskId=" + (session.TaskId ?? "(null)"));
                var fromState = session.State;
                EnqueueEvent(TaskEventType.Pause, reason, userInitiated: true);
                MarkSessionPaused(session);
                TransitionSession(fromState, TaskSessionState.UserPaused);
                ResetResumeChipSelection("Pause");
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "PauseAsync", "TaskTrackerService");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Resumes the paused task session; with none paused (Legacy mode, no task) the day's break itself ends.
        /// </summary>
        public Task ResumeAsync()
        {
            if (!ResumeFromUserBreak("TaskTracker:UserResume", userInitiated: true)
                && ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession?.State != TaskSessionState.UserPaused)
            {
                _dayActivitySummaryService.ResumeAsync(forceEarlyResume: false, _applicationDateTimeService.GetCurrentUtcDateTime(), "TaskTracker:UserResume");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ends the running session and opens a break of the default pause period on the day tracker.
        /// </summary>
        public async Task EndTaskAndStartBreakAsync()
        {
            var session = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
            if (session == null
                || (session.State != TaskSessionState.Running && session.State != TaskSessionState.NoTaskRunning))
            {
                return;
            }

            await StopInternalAsync("EndTaskAndStartBreak", eventReason: TaskPauseReason.UserBreak).ConfigureAwait(false);
            ResetResumeChipSelection("EndTaskAndStartBreak");
            try
            {
                var pauseTime = _applicationDateTimeService.GetCurrentUtcDateTime();
                var configManager = ApplicationUnityConfig.UnityContainer.Resolve<IConfigManager>();
                var pauseAmount = TimeSpan.FromMinutes(configManager.DefaultPausePeriod);
                _dayActivitySummaryService.PauseAsync(new PauseCommandEventArgs(pauseTime, pauseAmount, null), "TaskTracker:EndTaskAndStartBreak");
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "EndTaskAndStartBreakAsync", "TaskTrackerService");
            }
        }

        #endregion

        #region Start and stop

        private Task StartOnProjectInternalAsync(string projectId, string activityTypeId, DateTime? overrideUtc = null, string description = null)
        {
            // A project session carries no task id, so it is allowed without a task in every mode.
            return StartInternalAsync(null, overrideUtc, suppressOutboundEvent: false, allowNoTaskInAnyMode: true,
                                      description: description, projectId: projectId, activityTypeId: activityTypeId);
        }

        /// <summary>
        /// Stops a running or paused session so another target can start at the same instant, which is
        /// returned; null when nothing was active.
        /// </summary>
        private async Task<DateTime?> StopRunningSessionForSwitchAsync(string reason)
        {
            var current = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
            if (current == null || current.State == TaskSessionState.Idle)
            {
                return null;
            }

            var sharedNow = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
            await StopInternalAsync(reason, occurredUtcOverride: sharedNow).ConfigureAwait(false);
            return sharedNow;
        }

        /// <summary>
        /// A task id wins over a project; the no-task target starts only where the mode allows a null
        /// task id.
        /// </summary>
        private Task StartTargetAsync(string taskId, string projectId, string activityTypeId, bool wasNoTask, string description = null)
        {
            if (!string.IsNullOrEmpty(taskId))
            {
                return StartAsync(taskId, description);
            }
            if (!string.IsNullOrEmpty(projectId))
            {
                return StartOnProjectAsync(projectId, activityTypeId, description);
            }
            if (wasNoTask)
            {
                return StartInternalAsync(null, occurredUtcOverride: null, suppressOutboundEvent: false,
                                          allowNoTaskInAnyMode: false, description: description);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Emits the Stop (after a Pause when markPaused and the session is not already paused) at the
        /// override instant or now, clears the session and its persisted row, and credits the worked
        /// seconds to the day marker.
        /// </summary>
        private async Task StopInternalAsync(string reason, DateTime? occurredUtcOverride = null, bool suppressOutboundEvent = false,
                                             TaskPauseReason? eventReason = null, bool markPaused = false)
        {
            var mem = (ITaskTrackerMemory)_inMemoryDb;
            var session = mem.CurrentTaskSession;
            if (session == null)
            {
                return;
            }

            try
            {
                var fromState = session.State;
                var stopUtc = occurredUtcOverride ?? _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
                _loggingManager.Info($"[TaskTracker] Stop ({reason}) sessionId={session.SessionId} state={fromState} "
                                     + $"taskId={session.TaskId ?? "(null)"} projectId={session.ProjectId ?? "(null)"} at {stopUtc:O}.");

                if (fromState != TaskSessionState.Idle && !suppressOutboundEvent)
                {
                    if (markPaused && !session.PausedAtUtc.HasValue)
                    {
                        EnqueueEvent(TaskEventType.Pause, eventReason, false, null, stopUtc);
                    }
                    EnqueueEvent(TaskEventType.Stop, eventReason, true, null, stopUtc);
                }

                var workedSeconds = TaskLogWatermarkPolicy.ResolveEffectiveSeconds(session, stopUtc);
                session.EndedUtc = stopUtc;
                session.State = TaskSessionState.Idle;
                mem.CurrentTaskSession = null;
                await DeletePersistedSessionAsync(session.SessionId).ConfigureAwait(false);
                if (fromState != TaskSessionState.Idle)
                {
                    await BumpMode3DayMarkerAsync(workedSeconds, stopUtc.ToLocalTime().Date).ConfigureAwait(false);
                }

                SessionChanged?.Invoke(this, new TaskSessionChangedEventArgs(session, fromState, TaskSessionState.Idle));
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "StopInternalAsync", "TaskTrackerService");
            }
        }

        #endregion

        #region Session state and events

        /// <summary>
        /// The persisted row is not written here: the pause and resume marks beside each transition
        /// persist what recovery reads, and a second write racing theirs could land first. The
        /// heartbeat re-persists the state.
        /// </summary>
        private void TransitionSession(TaskSessionState from, TaskSessionState to)
        {
            var session = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
            if (session == null)
            {
                return;
            }

            session.State = to;
            _loggingManager.Info($"[TaskTracker] Session {session.SessionId} {from} -> {to}.");
            SessionChanged?.Invoke(this, new TaskSessionChangedEventArgs(session, from, to));
        }

        /// <summary>
        /// Builds the event from the current session (nothing is queued without one). The accumulated
        /// seconds are those of the session at the event instant, frozen while paused. A Stop is queued
        /// persisted, because the session row is deleted right after it.
        /// </summary>
        private void EnqueueEvent(TaskEventType type, TaskPauseReason? reason = null, bool userInitiated = false,
                                  string taskIdOverride = null, DateTime? occurredUtcOverride = null, string reasonName = null,
                                  string comment = null, string breakQuestionAnswersJson = null, bool? isWorkingReason = null)
        {
            var session = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
            if (session == null)
            {
                return;
            }

            var occurredUtc = occurredUtcOverride ?? _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
            _batchSync.Enqueue(new TaskLogAppEntity
            {
                SessionId = session.SessionId,
                TaskId = taskIdOverride ?? session.TaskId,
                ProjectAreaId = session.ProjectId,
                ActivityTypeId = session.ActivityTypeId,
                Type = type,
                OccurredUtc = occurredUtc,
                Reason = reason,
                TrackerMode = _currentMode,
                AccumulatedSeconds = TaskLogWatermarkPolicy.ResolveEffectiveSeconds(session, occurredUtc),
                RecordType = TaskLogWatermarkPolicy.ResolveRecordType(session.State),
                TimeSheetDate = _inMemoryDb?.TimeSummaryAppEntity?.TimeSheetDate?.RunningDateTime.Date,
                UserInitiated = userInitiated,
                ReasonName = reasonName,
                Comment = comment,
                BreakQuestionAnswersJson = breakQuestionAnswersJson,
                IsWorkingReason = isWorkingReason
            }, persist: type == TaskEventType.Stop);
        }

        private void BeginWebOriginatedTransition(string reason)
        {
            _webOriginatedTransitionUntilUtc = DateTime.UtcNow + WebOriginatedTransitionWindow;
            _loggingManager.Info("[TaskTracker] Transition window opened (" + reason + ") for "
                                 + WebOriginatedTransitionWindow.TotalSeconds + "s.");
        }

        private bool IsWithinWebOriginatedTransition()
        {
            var until = _webOriginatedTransitionUntilUtc;
            return until.HasValue && DateTime.UtcNow < until.Value;
        }

        private bool IsTrackingDisabledFromSite()
        {
            try
            {
                return _inMemoryDb?.TrackerConfigFromServer?.TrackerSettings?.IsTrackingEnabled == false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The mode comes from the server's tracker settings; without one the tracker runs in Legacy mode.
        /// </summary>
        private void RefreshMode()
        {
            var mode = _inMemoryDb?.TrackerConfigFromServer?.TrackerSettings?.TaskTrackerMode ?? TaskTrackerMode.Legacy;
            var previous = _currentMode;
            if (mode == previous)
            {
                return;
            }

            _currentMode = mode;
            _loggingManager.Info($"[TaskTracker] Mode changed {previous} -> {mode}.");
            ModeChanged?.Invoke(this, new TaskModeChangedEventArgs(previous, mode));
            // A recovered target held back by the mode gate can resume now.
            TryAutoResumeRecoveredTask();
        }

        /// <summary>
        /// A new session drops the idle span and the idle-break restart target it may have left.
        /// </summary>
        private void InvalidateStaleIdleConfirmationStateOnNewSession(string reason)
        {
            if (_idleStartedUtcForSession.HasValue || !string.IsNullOrEmpty(_autoResumeTaskIdAfterBreak)
                || !string.IsNullOrEmpty(_autoResumeProjectIdAfterBreak) || _autoResumeIsNoTaskSession)
            {
                _loggingManager.Info("[TaskTracker] New session (" + reason + ") — clearing stale idle state and idle-break restart target.");
            }
            _idleStartedUtcForSession = null;
            _autoResumeTaskIdAfterBreak = null;
            _autoResumeIsNoTaskSession = false;
            _autoResumeProjectIdAfterBreak = null;
            _autoResumeActivityTypeIdAfterBreak = null;
        }

        /// <summary>
        /// Asks the user through the conflict prompt only when another desktop was reported running this
        /// user's session; a forced start or a failing prompt goes ahead.
        /// </summary>
        private async Task<bool> EnsureSingleDesktopAsync(bool force)
        {
            var otherDevice = _runningElsewhereDeviceName;
            if (force || string.IsNullOrEmpty(otherDevice))
            {
                return true;
            }

            try
            {
                var conflictUi = ApplicationUnityConfig.UnityContainer.Resolve<IMultiDesktopConflictUiState>();
                var proceed = await conflictUi.ShowAsync(otherDevice).ConfigureAwait(false);
                _loggingManager.Info("[TaskTracker] Multi-desktop conflict with " + otherDevice + ": proceed=" + proceed);
                return proceed;
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "EnsureSingleDesktopAsync", "TaskTrackerService");
                return true;
            }
        }

        private void ClearRunningElsewhereInfo()
        {
            _runningElsewhereDeviceName = null;
        }

        private bool? ResolveBreakReasonIsWorking(Guid? breakReasonId)
        {
            if (!breakReasonId.HasValue)
            {
                return null;
            }

            try
            {
                var trackingVm = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
                var reasons = trackingVm?.BreakReasonsCollection;
                if (reasons == null)
                {
                    return null;
                }
                foreach (var breakReason in reasons)
                {
                    if (breakReason != null && breakReason.Id == breakReasonId)
                    {
                        return breakReason.IsWorking;
                    }
                }
            }
            catch (Exception ex)
            {
                _loggingManager?.Error(ex, "ResolveBreakReasonIsWorking", "TaskTrackerService");
            }
            return null;
        }

        #endregion

        #region Wiring

        private async Task RecoverOnStartupAsync()
        {
            await RecoverCrashedSessionOnStartupAsync().ConfigureAwait(false);
            // The journal is read after session recovery has waited for the tables and the user.
            await RecoverJournaledBlockTouchesOnStartupAsync().ConfigureAwait(false);
        }

        private void OnInMemoryDbPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e?.PropertyName)
                {
                    case nameof(IInMemoryDb.TrackerConfigFromServer):
                        RefreshMode();
                        break;
                    case nameof(IInMemoryDb.TimeBreakDetailsAppEntity):
                    case nameof(IInMemoryDb.TimeSummaryAppEntity):
                        ObserveInMemoryEntities();
                        break;
                    case nameof(IInMemoryDb.IsCurrentlyOnFixedBreak):
                    case nameof(IInMemoryDb.FixedBreakTimings):
                        HandleFixedBreakChange();
                        break;
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "OnInMemoryDbPropertyChanged", "TaskTrackerService");
            }
        }

        /// <summary>
        /// Follows the break record and the time summary the in-memory database currently holds; a new
        /// time summary with another timesheet date counts as a rollover.
        /// </summary>
        private void ObserveInMemoryEntities()
        {
            var breakDetails = _inMemoryDb?.TimeBreakDetailsAppEntity;
            if (!ReferenceEquals(breakDetails, _observedBreakDetails))
            {
                if (_observedBreakDetails != null)
                {
                    _observedBreakDetails.PropertyChanged -= OnBreakDetailsChanged;
                }
                _observedBreakDetails = breakDetails;
                if (breakDetails != null)
                {
                    breakDetails.PropertyChanged += OnBreakDetailsChanged;
                }
            }

            var timeSummary = _inMemoryDb?.TimeSummaryAppEntity;
            if (!ReferenceEquals(timeSummary, _observedTimeSummary))
            {
                if (_observedTimeSummary != null)
                {
                    _observedTimeSummary.PropertyChanged -= OnTimeSummaryPropertyChanged;
                }
                _observedTimeSummary = timeSummary;
                if (timeSummary != null)
                {
                    timeSummary.PropertyChanged += OnTimeSummaryPropertyChanged;
                }
                _ = HandleTimeSheetDateRolloverAsync();
            }
        }

        /// <summary>
        /// The first timesheet date seen, or the same date again, is no rollover.
        /// </summary>
        private async Task HandleTimeSheetDateRolloverAsync()
        {
            try
            {
                var newDate = _inMemoryDb?.TimeSummaryAppEntity?.TimeSheetDate?.RunningDateTime.Date;
                var previousDate = _lastTimeSheetDate;
                _lastTimeSheetDate = newDate;
                if (!previousDate.HasValue || !newDate.HasValue || previousDate.Value == newDate.Value)
                {
                    return;
                }

                _loggingManager.Info($"[TaskTracker] TimeSheetDate rollover {previousDate.Value:yyyy-MM-dd} -> {newDate.Value:yyyy-MM-dd}.");
                await SplitActiveSessionAtShiftDayBoundaryAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "HandleTimeSheetDateRolloverAsync", "TaskTrackerService");
            }
        }

        /// <summary>
        /// Every cadence: re-reads the mode, follows the fixed-break schedule, re-persists the active
        /// session as proof of life for crash recovery, advances the open block touches, and starts a
        /// resume deferred by a locked workstation once it is unlocked.
        /// </summary>
        private void OnHeartbeatTick(object state)
        {
            try
            {
                RefreshMode();
                HandleFixedBreakChange();

                var session = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
                if (session != null && session.State != TaskSessionState.Idle)
                {
                    _ = PersistCurrentSessionAsync();
                }

                var nowUtc = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
                foreach (var block in _openBlockTouches.Values)
                {
                    var touchUtc = TaskLogWatermarkPolicy.ResolveAdvancedTouchUtc(block, nowUtc);
                    if (!touchUtc.HasValue)
                    {
                        continue;
                    }
                    block.TouchUtc = touchUtc.Value;
                    _ = PersistBlockTouchAsync(block);
                }

                if (_hasDeferredResume)
                {
                    _ = ResumeDeferredAfterUnlockAsync();
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "OnHeartbeatTick", "TaskTrackerService");
            }
        }

        #endregion

        #region Fixed break

        private void SurfaceTaskTrackerWindowForFixedBreak()
        {
            try
            {
                var interactiveVm = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel>();
                interactiveVm?.RefreshVisibilities();
                _loggingManager.Info("[TaskTracker] FixedBreak started — tracker view refreshed to show the break.");
            }
            catch (Exception ex)
            {
                _loggingManager?.Error(ex, "SurfaceTaskTrackerWindowForFixedBreak", "TaskTrackerService");
            }
        }

        /// <summary>
        /// Pauses an active session as FixedBreakPaused, emits the opening Pause of the Break block on
        /// the break's session id, and journals the block so a kill during the break can still close it.
        /// </summary>
        private async Task OpenFixedBreakBlockAsync(bool sessionWasRunning)
        {
            try
            {
                if (!_fixedBreakEttSessionId.HasValue || !_fixedBreakEttStartUtc.HasValue)
                {
                    return;
                }

                var session = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
                if (sessionWasRunning && session != null)
                {
                    var fromState = session.State;
                    MarkSessionPaused(session);
                    TransitionSession(fromState, TaskSessionState.FixedBreakPaused);
                }

                var timeSheetDate = _inMemoryDb?.TimeSummaryAppEntity?.TimeSheetDate?.RunningDateTime.Date;
                _batchSync.Enqueue(new TaskLogAppEntity
                {
                    SessionId = _fixedBreakEttSessionId.Value,
                    TaskId = _fixedBreakEttTaskId,
                    ProjectAreaId = _fixedBreakEttProjectId,
                    ActivityTypeId = _fixedBreakEttActivityTypeId,
                    Type = TaskEventType.Pause,
                    OccurredUtc = _fixedBreakEttStartUtc.Value,
                    Reason = TaskPauseReason.FixedBreak,
                    TrackerMode = _currentMode,
                    AccumulatedSeconds = 0,
                    RecordType = TaskRecordType.Break,
                    TimeSheetDate = timeSheetDate
                }, applyTimeOffset: true);
                _fixedBreakEttPauseEmitted = true;

                var block = new TaskLogBlockTouchAppEntity
                {
                    SessionId = _fixedBreakEttSessionId.Value,
                    Owner = TaskLogBlockOwner.FixedBreak,
                    RecordType = TaskRecordType.Break,
                    OpenedUtc = _fixedBreakEttStartUtc.Value,
                    TouchUtc = _fixedBreakEttStartUtc.Value,
                    LastPublishedTouchUtc = _fixedBreakEttStartUtc.Value,
                    ScheduledCeilingUtc = _fixedBreakEttScheduledEndUtc,
                    TaskId = _fixedBreakEttTaskId,
                    ProjectAreaId = _fixedBreakEttProjectId,
                    ActivityTypeId = _fixedBreakEttActivityTypeId,
                    TrackerMode = _currentMode,
                    TimeSheetDate = timeSheetDate
                };
                _openBlockTouches[block.SessionId] = block;
                await PersistBlockTouchAsync(block).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "OpenFixedBreakBlockAsync", "TaskTrackerService");
            }
        }

        /// <summary>
        /// Runs after the break span is emitted: the session the break paused was closed by the span's
        /// Stop, so it is dropped, and the remembered target restarts. A crash-recovery resume deferred by
        /// the break is retried.
        /// </summary>
        private void ArmFixedBreakResume()
        {
            var mem = (ITaskTrackerMemory)_inMemoryDb;
            var paused = mem.CurrentTaskSession;
            if (paused != null && paused.State == TaskSessionState.FixedBreakPaused)
            {
                paused.EndedUtc = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
                paused.State = TaskSessionState.Idle;
                mem.CurrentTaskSession = null;
                _ = DeletePersistedSessionAsync(paused.SessionId);
                SessionChanged?.Invoke(this, new TaskSessionChangedEventArgs(paused, TaskSessionState.FixedBreakPaused, TaskSessionState.Idle));
            }

            var taskId = _fixedBreakResumeTaskId;
            var projectId = _fixedBreakResumeProjectId;
            var activityTypeId = _fixedBreakResumeActivityTypeId;
            var wasNoTask = _fixedBreakResumeWasNoTask;
            _fixedBreakResumeTaskId = null;
            _fixedBreakResumeProjectId = null;
            _fixedBreakResumeActivityTypeId = null;
            _fixedBreakResumeWasNoTask = false;

            if (!string.IsNullOrEmpty(taskId) || !string.IsNullOrEmpty(projectId) || wasNoTask)
            {
                _loggingManager.Info("[TaskTracker] FixedBreak ended — restarting taskId=" + (taskId ?? "(null)")
                                     + " projectId=" + (projectId ?? "(null)") + " isNoTask=" + wasNoTask);
                _ = StartTargetAsync(taskId, projectId, activityTypeId, wasNoTask);
            }

            TryAutoResumeRecoveredTask();
        }

        #endregion

        #region Block touches, day marker, lock

        private async Task PersistBlockTouchAsync(TaskLogBlockTouchAppEntity block)
        {
            try
            {
                if (_localDb?.SqlLiteAsyncConnection == null)
                {
                    return;
                }
                var entity = new TaskLogBlockTouchDbEntity(block)
                {
                    UserId = _inMemoryDb?.UserContextAppEntity?.UserId?.ToString()
                };
                await _localDb.SqlLiteAsyncConnection.InsertOrReplaceAsync(entity).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "PersistBlockTouchAsync", "TaskTrackerService");
            }
        }

        private void RemoveNonSessionBlockTouch(Guid sessionId, TaskLogBlockOwner owner, string reason)
        {
            if (_openBlockTouches.TryGetValue(sessionId, out var block) && block.Owner == owner)
            {
                _openBlockTouches.TryRemove(sessionId, out _);
            }
            _loggingManager.Info($"[TaskTracker] Removing {owner} block touch {sessionId} ({reason}).");
            DeletePersistedBlockTouch(sessionId);
        }

        private void DeletePersistedBlockTouch(Guid id)
        {
            _ = DeleteAsync();

            async Task DeleteAsync()
            {
                try
                {
                    if (_localDb == null)
                    {
                        return;
                    }
                    await _localDb.DeleteRecordAsync<TaskLogBlockTouchDbEntity>("'" + id + "'").ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _loggingManager.Error(ex, "DeletePersistedBlockTouch", "TaskTrackerService");
                }
            }
        }

        private static bool RecoveryRowBelongsToCurrentUser(string rowUserId, string currentUserId)
        {
            return !string.IsNullOrEmpty(rowUserId)
                   && !string.IsNullOrEmpty(currentUserId)
                   && string.Equals(rowUserId, currentUserId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Adds the seconds to the marker's total for the given local date; a marker holding another date
        /// starts that date's total from zero.
        /// </summary>
        private async Task BumpMode3DayMarkerAsync(long seconds, DateTime date)
        {
            try
            {
                if (seconds <= 0 || _localDb?.SqlLiteAsyncConnection == null)
                {
                    return;
                }

                var entity = await ReadDayMarkerRowAsync().ConfigureAwait(false)
                             ?? new TaskTrackerDayMarkerDbEntity { Id = 1 };
                entity.Id = 1;
                entity.UserId = _inMemoryDb?.UserContextAppEntity?.UserId?.ToString();
                if (entity.Mode3Date?.Date != date.Date)
                {
                    entity.Mode3Date = date.Date;
                    entity.Mode3AccumulatedSeconds = 0;
                }
                entity.Mode3AccumulatedSeconds += seconds;

                await _localDb.SqlLiteAsyncConnection.InsertOrReplaceAsync(entity).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "BumpMode3DayMarkerAsync", "TaskTrackerService");
            }
        }

        /// <summary>
        /// Locked means the active window is the platform's lock screen. Without a registered process
        /// tracker or lock-screen provider the workstation counts as unlocked.
        /// </summary>
        private async Task<bool> IsWorkstationLockedNowAsync()
        {
            try
            {
                var container = ApplicationUnityConfig.UnityContainer;
                if (container == null || !container.IsRegistered<IProcessUsageTracker>() || !container.IsRegistered<ILockScreenProvider>())
                {
                    return false;
                }

                var activeWindow = await container.Resolve<IProcessUsageTracker>().GetActiveWindowDetailsWithoutPId().ConfigureAwait(false);
                var applicationName = activeWindow?.ApplicationName;
                return !string.IsNullOrEmpty(applicationName)
                       && container.Resolve<ILockScreenProvider>().IsLockScreenOpened(applicationName);
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "IsWorkstationLockedNowAsync", "TaskTrackerService");
                return false;
            }
        }

        private void StashResumeForUnlock(string taskId, string projectId, string activityId, bool wasNoTaskSession, string reason)
        {
            _deferredResumeTaskId = taskId;
            _deferredResumeProjectId = projectId;
            _deferredResumeActivityTypeId = activityId;
            _deferredResumeWasNoTask = wasNoTaskSession;
            _hasDeferredResume = true;
            _loggingManager.Info("[TaskTracker] Workstation locked — resume deferred until unlock (" + reason + "). taskId="
                                 + (taskId ?? "(null)") + " projectId=" + (projectId ?? "(null)") + " isNoTask=" + wasNoTaskSession);
        }

        private void ClearDeferredResume()
        {
            if (_hasDeferredResume)
            {
                _loggingManager.Info("[TaskTracker] Deferred resume cancelled.");
            }
            _hasDeferredResume = false;
            _deferredResumeWasNoTask = false;
            _deferredResumeTaskId = null;
            _deferredResumeProjectId = null;
            _deferredResumeActivityTypeId = null;
        }

        private async Task ResumeDeferredAfterUnlockAsync()
        {
            try
            {
                if (await IsWorkstationLockedNowAsync().ConfigureAwait(false) || !_hasDeferredResume)
                {
                    return;
                }

                var taskId = _deferredResumeTaskId;
                var projectId = _deferredResumeProjectId;
                var activityTypeId = _deferredResumeActivityTypeId;
                var wasNoTask = _deferredResumeWasNoTask;
                ClearDeferredResume();
                _loggingManager.Info("[TaskTracker] Workstation unlocked — starting the deferred resume.");
                await StartTargetAsync(taskId, projectId, activityTypeId, wasNoTask).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "ResumeDeferredAfterUnlockAsync", "TaskTrackerService");
            }
        }

        #endregion
    }
}
