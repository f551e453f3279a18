using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces;
using CydaRel.Tracker.Core.ApplicationCommands;
using CydaRel.Tracker.Core.ApplicationCommands.ActivityViolationCommands;
using CydaRel.Tracker.Core.ApplicationCommands.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Entities;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using Unity;

namespace CydaRel.Tracker.Core.ActivityComponent
{
    /// <summary>
    /// Keeps the signed-in user's day as stretches (working, break, offline) in
    /// IInMemoryDb.DayActivitySummaryModels and moves the tracker between them. Pause and resume
    /// mark the break in TimeBreakDetailsAppEntity and mail the manager through the server. While
    /// tracking runs, a tracking tick each minute records the active application and queues the
    /// behaviour rule check of the running application, and an idle tick each second watches for
    /// the user going idle. A reminder tick each second asks the user to resume once a break
    /// passes its planned end, and to start work when the working hours begin.
    /// </summary>
    public class DayActivitySummaryService : IDayActivitySummaryService, IActivityController
    {
        private static readonly TimeSpan TrackingTickPeriod = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan IdleTickPeriod = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan ReminderPeriod = TimeSpan.FromMinutes(5);

        private readonly ILoggingManager _loggingManager;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly IDateCalendarService _dateCalendarService;
        private readonly IUserService _userService;
        private readonly IServerService _serverService;
        private readonly ITaskEventBatchSyncService _taskEventBatchSyncService;
        private readonly ITaskWrapper _taskWrapper;
        private readonly IUnityContainer _unityContainer;
        private readonly IStatusCounterProvider _statusCounterProvider;
        private readonly object _stretchLock = new object();
        private Timer _trackingTickTimer;
        private Timer _idleTickTimer;
        private DateTime? _plannedBreakEndUtc;
        private readonly Timer _reminderTimer;
        private int _breakReminderNumber;
        private DateTime? _lastReminderTickUtc;
        private DateTime? _startWorkReminderDueUtc;
        private int _startWorkReminderNumber;

        public DayActivitySummaryService(ILoggingManager loggingManager, IInMemoryDb inMemoryDb,
            IApplicationDateTimeService applicationDateTimeService, IDateCalendarService dateCalendarService,
            IUserService userService, IServerService serverService, ITaskEventBatchSyncService taskEventBatchSyncService,
            ITaskWrapper taskWrapper, IUnityContainer unityContainer, IStatusCounterProvider statusCounterProvider)
        {
            _loggingManager = loggingManager;
            _inMemoryDb = inMemoryDb;
            _applicationDateTimeService = applicationDateTimeService;
            _dateCalendarService = dateCalendarService;
            _userService = userService;
            _serverService = serverService;
            _taskEventBatchSyncService = taskEventBatchSyncService;
            _taskWrapper = taskWrapper;
            _unityContainer = unityContainer;
            _statusCounterProvider = statusCounterProvider;
            _reminderTimer = new Timer(_ => OnReminderTick(), null, IdleTickPeriod, IdleTickPeriod);
        }

        public DayActivitySummaryModel GetTheMostRecentActivity()
        {
            var userId = _inMemoryDb.UserContextAppEntity?.UserId;
            lock (_stretchLock)
            {
                return _inMemoryDb.DayActivitySummaryModels?
                    .Where(x => x.UserId == userId)
                    .OrderBy(x => x.StartApplicationDateTimeEntity)
                    .LastOrDefault();
            }
        }

        /// <summary>
        /// The status of the open stretch; Offline when the day has none open.
        /// </summary>
        public TrackerStatusEnum GetTheCurrentStatus()
        {
            var mostRecent = GetTheMostRecentActivity();
            return mostRecent == null || mostRecent.EndApplicationDateTimeEntity != null ? TrackerStatusEnum.Offline : mostRecent.TrackerStatus;
        }

        public void StartTracking(bool userInitiated, ApplicationDateTimeEntity applicationDateTimeEntity, string reason)
        {
            Utilities.TryCatch($"Start tracking ({reason})", () =>
            {
                var at = applicationDateTimeEntity ?? _applicationDateTimeService.GetCurrentUtcDateTime();
                _loggingManager.Info($"Start tracking at {at}, user initiated {userInitiated}: {reason}");
                if (GetTheCurrentStatus() != TrackerStatusEnum.Working)
                {
                    StartStretch(TrackerStatusEnum.Working, at, null);
                }
                _inMemoryDb.TrackingInProgress = true;
                _trackingTickTimer ??= new Timer(_ => OnTrackingTick(), null, TimeSpan.Zero, TrackingTickPeriod);
                _idleTickTimer ??= new Timer(_ => OnIdleTick(), null, IdleTickPeriod, IdleTickPeriod);
            });
        }

        public void PauseAsync(PauseCommandEventArgs pauseCommandEventArgs, string reason)
        {
            Utilities.TryCatch($"Pause ({reason})", () =>
            {
                var pauseTime = pauseCommandEventArgs.PauseTime ?? _applicationDateTimeService.GetCurrentUtcDateTime();
                _breakReminderNumber = 0;
                if (GetTheCurrentStatus() == TrackerStatusEnum.Break)
                {
                    _plannedBreakEndUtc = pauseTime.RunningDateTime + pauseCommandEventArgs.PauseAmount;
                    _loggingManager.Info($"A break is already running, it now ends at {_plannedBreakEndUtc:O}: {reason}");
                    return;
                }

                _loggingManager.Info($"Pausing at {pauseTime} for {pauseCommandEventArgs.PauseAmount} ({pauseCommandEventArgs.BreakReason}): {reason}");
                StartStretch(TrackerStatusEnum.Break, pauseTime, pauseCommandEventArgs.BreakReason);
                GetTheMostRecentActivity().BreakReasonId = pauseCommandEventArgs.BreakReasonId;
                _plannedBreakEndUtc = pauseTime.RunningDateTime + pauseCommandEventArgs.PauseAmount;
                _inMemoryDb.TrackingInProgress = false;

                var breakDetails = _inMemoryDb.TimeBreakDetailsAppEntity ?? (_inMemoryDb.TimeBreakDetailsAppEntity = new TimeBreakDetailsAppEntity());
                breakDetails.BreakOutTime = null;
                breakDetails.BreakInTime = pauseTime.RunningDateTime;

                var mail = new SendPauseOrResumeEmailToManagerInputModel
                {
                    UserId = _inMemoryDb.UserContextAppEntity?.UserId,
                    BreakReason = pauseCommandEventArgs.BreakReason,
                    PauseDateTime = pauseTime.RunningDateTime,
                    PausePeriodInMinutes = (int)pauseCommandEventArgs.PauseAmount.TotalMinutes
                };
                _taskWrapper.ExecuteAsyncFunctionInNewThread("Pause mail to manager", async () =>
                {
                    var sent = await _userService.SendPauseStatusMailToManager(mail).ConfigureAwait(false);
                    _loggingManager.Info($"Pause mail to manager {(sent != null ? "sent" : "not sent")}");
                });
            });
        }

        public void ResumeAsync(bool forceEarlyResume, ApplicationDateTimeEntity applicationDateTimeEntity, string reason)
        {
            Utilities.TryCatch($"Resume ({reason})", () =>
            {
                var breakStretch = GetTheMostRecentActivity();
                if (breakStretch == null || breakStretch.TrackerStatus != TrackerStatusEnum.Break || breakStretch.EndApplicationDateTimeEntity != null)
                {
                    _loggingManager.Info($"Resume ignored, no break is running: {reason}");
                    return;
                }

                var resumeTime = applicationDateTimeEntity ?? _applicationDateTimeService.GetCurrentUtcDateTime();
                if (forceEarlyResume && resumeTime.RunningDateTime < _plannedBreakEndUtc)
                {
                    _loggingManager.Info($"Break ends before its planned end {_plannedBreakEndUtc:O}");
                }
                _loggingManager.Info($"Resuming at {resumeTime}: {reason}");
                StartStretch(TrackerStatusEnum.Working, resumeTime, null);
                _inMemoryDb.TrackingInProgress = true;
                if (_inMemoryDb.TimeBreakDetailsAppEntity != null)
                {
                    _inMemoryDb.TimeBreakDetailsAppEntity.BreakOutTime = resumeTime.RunningDateTime;
                    _inMemoryDb.TimeBreakDetailsAppEntity.BreakInTime = null;
                }

                var mail = new SendPauseOrResumeEmailToManagerInputModel
                {
                    UserId = breakStretch.UserId,
                    BreakReason = breakStretch.BreakReason,
                    PauseDateTime = breakStretch.StartApplicationDateTimeEntity.RunningDateTime,
                    ResumeDateTime = resumeTime.RunningDateTime,
                    PausePeriodInMinutes = (int)(resumeTime.RunningDateTime - breakStretch.StartApplicationDateTimeEntity.RunningDateTime).TotalMinutes
                };
                _taskWrapper.ExecuteAsyncFunctionInNewThread("Resume mail to manager", async () =>
                {
                    var sent = await _userService.SendResumeStatusMailToManager(mail).ConfigureAwait(false);
                    _loggingManager.Info($"Resume mail to manager {(sent ? "sent" : "not sent")}");
                });
            });
        }

        /// <summary>
        /// The window is closing: what the day holds is pushed to the server before the process
        /// goes.
        /// </summary>
        public async Task CrashSync(string reason)
        {
            _loggingManager.Info($"Crash sync: {reason}");
            await _serverService.TrySyncToServerAsync(reason, null).ConfigureAwait(false);
            await _taskEventBatchSyncService.FlushAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The user exits: the open stretch ends at exitTime (now when null), tracking stops and the
        /// day is pushed to the server.
        /// </summary>
        public async Task ExitSync(string reason, ApplicationDateTimeEntity exitTime)
        {
            _loggingManager.Info($"Exit sync: {reason}");
            Utilities.TryCatch("Closing the open stretch on exit", () =>
            {
                StartStretch(TrackerStatusEnum.Offline, exitTime ?? _applicationDateTimeService.GetCurrentUtcDateTime(), null);
                _inMemoryDb.TrackingInProgress = false;
                _trackingTickTimer?.Dispose();
                _trackingTickTimer = null;
                _idleTickTimer?.Dispose();
                _idleTickTimer = null;
            });
            await CrashSync(reason).ConfigureAwait(false);
        }

        /// <summary>
        /// Hands the views a fresh copy of the day's stretches, so bound lists show the latest.
        /// </summary>
        public Task RefreshViewsAsync()
        {
            lock (_stretchLock)
            {
                _inMemoryDb.DayActivitySummaryModels = (_inMemoryDb.DayActivitySummaryModels ?? new List<DayActivitySummaryModel>()).ToList();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ends the open stretch at the given time and opens one with the given status there.
        /// Offline only ends the open stretch.
        /// </summary>
        private void StartStretch(TrackerStatusEnum trackerStatus, ApplicationDateTimeEntity at, string breakReason)
        {
            var userId = _inMemoryDb.UserContextAppEntity?.UserId;
            lock (_stretchLock)
            {
                var stretches = (_inMemoryDb.DayActivitySummaryModels ?? new List<DayActivitySummaryModel>()).ToList();
                foreach (var open in stretches.Where(x => x.UserId == userId && x.EndApplicationDateTimeEntity == null))
                {
                    open.EndApplicationDateTimeEntity = at;
                }
                if (trackerStatus != TrackerStatusEnum.Offline)
                {
                    var timeSheetDate = _dateCalendarService.GetTimeSheetDateBasedOnTime(_inMemoryDb.TrackerConfigFromServer?.WorkHours, at);
                    stretches.Add(new DayActivitySummaryModel
                    {
                        UserId = userId,
                        TimeSheetDate = (timeSheetDate ?? at).RunningDate,
                        TrackerStatus = trackerStatus,
                        StartApplicationDateTimeEntity = at,
                        BreakReason = breakReason
                    });
                }
                _inMemoryDb.DayActivitySummaryModels = stretches;
            }
        }

        /// <summary>
        /// The idle detection. The user was last active at the later of the last keyboard or mouse
        /// input the system reports (IInactivityInputProvider) and the last click proving work
        /// (UserLastActiveOn). From half the configured idle time on, the idle span is being built
        /// and counts down to full idle; at the full idle time the day turns idle from that moment
        /// and the idle span is complete: the idle-time alert waits for the user's answer. An
        /// unknown last input detects nothing.
        /// </summary>
        private void OnIdleTick()
        {
            Utilities.TryCatch("Idle tick", () =>
            {
                var idleLimit = TimeSpan.FromMinutes(_inMemoryDb.TrackerConfigFromServer?.TrackerSettings?.IdleTimeFrequency ?? 0);
                var working = GetTheMostRecentActivity();
                var lastInputTick = _unityContainer.IsRegistered<IInactivityInputProvider>() ? _unityContainer.Resolve<IInactivityInputProvider>().GetLastInputTick() : null;
                if (!_inMemoryDb.TrackingInProgress || idleLimit <= TimeSpan.Zero || lastInputTick == null
                    || working?.TrackerStatus != TrackerStatusEnum.Working || working.EndApplicationDateTimeEntity != null)
                {
                    return;
                }

                var now = DateTime.UtcNow;
                var lastActive = now.AddMilliseconds(-unchecked((uint)Environment.TickCount - lastInputTick.Value));
                if (_statusCounterProvider.UserLastActiveOn > lastActive)
                {
                    lastActive = _statusCounterProvider.UserLastActiveOn.Value;
                }
                var idleFor = now - lastActive;
                if (idleFor < idleLimit / 2)
                {
                    if (_inMemoryDb.IdleConstructionIdleLogEntity != null)
                    {
                        _inMemoryDb.IdleConstructionIdleLogEntity = null;
                    }
                    return;
                }
                if (idleFor < idleLimit)
                {
                    if (_inMemoryDb.IdleConstructionIdleLogEntity == null)
                    {
                        _inMemoryDb.AddTrackerEvent("Half Idle Time Alert");
                    }
                    _inMemoryDb.IdleConstructionIdleLogEntity = new IdleConstructionIdleLogEntityModel { SecondsToFullIdle = (int)(idleLimit - idleFor).TotalSeconds };
                    return;
                }

                _loggingManager.Info($"No activity since {lastActive:O}: the day turns idle.");
                var idleStart = _applicationDateTimeService.GetCurrentUtcDateTime().AddTimeSpan(-idleFor);
                idleStart = idleStart.CompareTo(working.StartApplicationDateTimeEntity) < 0 ? working.StartApplicationDateTimeEntity : idleStart;
                StartStretch(TrackerStatusEnum.Idle, idleStart, null);
                _inMemoryDb.AddTrackerEvent("Idle Time Alert");
                _inMemoryDb.IdleConstructionIdleLogEntity = new IdleConstructionIdleLogEntityModel
                {
                    CompletedIdleCycle = true,
                    IdleLogDescription = $"You have been idle since {idleStart.RunningDateTime.ToLocalTime():hh:mm tt} ({(int)idleFor.TotalMinutes} minutes)."
                };
            });
        }

        /// <summary>
        /// Once a break passes its planned end the user is asked to resume, and asked again each
        /// ReminderPeriod while it runs on. When the working hours begin and the user has not
        /// started, the user is asked to start; Not now asks again after ReminderPeriod. While no
        /// user is signed in or the server's time is not yet set, nothing is read or asked.
        /// </summary>
        private void OnReminderTick()
        {
            Utilities.TryCatch("Reminder tick", () =>
            {
                if (_inMemoryDb.UserContextAppEntity == null || !_applicationDateTimeService.IsServerTimeSet)
                {
                    return;
                }
                var clock = _applicationDateTimeService.GetCurrentUtcDateTime();
                var now = clock.RunningDateTime;
                var breakReminder = _plannedBreakEndUtc == null || now < _plannedBreakEndUtc ? 0 : 1 + (int)((now - _plannedBreakEndUtc.Value) / ReminderPeriod);
                if (breakReminder > _breakReminderNumber && GetTheCurrentStatus() == TrackerStatusEnum.Break)
                {
                    _breakReminderNumber = breakReminder;
                    _unityContainer.Resolve<IUserNotificationViewModel>().RemindBreak(breakReminder);
                }

                if (_lastReminderTickUtc != null && _inMemoryDb.IsThereAnActiveShiftNow(new ApplicationDateTimeEntity(now))
                    && !_inMemoryDb.IsThereAnActiveShiftNow(new ApplicationDateTimeEntity(_lastReminderTickUtc.Value)))
                {
                    _startWorkReminderNumber = 0;
                    _startWorkReminderDueUtc = now;
                }
                _lastReminderTickUtc = now;
                if (_startWorkReminderDueUtc <= now)
                {
                    _startWorkReminderDueUtc = null;
                    if (GetTheCurrentStatus() == TrackerStatusEnum.Offline && _inMemoryDb.IsThereAnActiveShiftNow(clock))
                    {
                        _unityContainer.Resolve<IUserNotificationViewModel>().RemindToStartWork(++_startWorkReminderNumber,
                            () => _startWorkReminderDueUtc = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime + ReminderPeriod);
                    }
                }
            });
        }

        /// <summary>
        /// While the user is Working, the active application (IProcessUsageTracker) is recorded as the day's activity
        /// spans: the open span (RunningActivityLogAppEntity) runs on to now while the application stays, otherwise it
        /// ends and a span of the new application opens, with the first behaviour rule whose lookup word its name holds.
        /// Once the user is no longer Working the open span ends where working ended.
        /// </summary>
        private void RecordActiveApplication()
        {
            var streams = _inMemoryDb.ActivityStreamsForSyncAppEntity ??= new ActivityStreamsForSyncAppEntityModel();
            var current = GetTheMostRecentActivity();
            var isWorking = _inMemoryDb.TrackingInProgress && current?.TrackerStatus == TrackerStatusEnum.Working && current.EndApplicationDateTimeEntity == null;
            var applicationName = isWorking && _unityContainer.IsRegistered<IProcessUsageTracker>()
                ? _unityContainer.Resolve<IProcessUsageTracker>().GetActiveWindowDetails().GetAwaiter().GetResult()?.ApplicationName
                : null;
            var now = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
            var running = streams.RunningActivityLogAppEntity;
            if (running != null)
            {
                var end = isWorking ? now : (current?.EndApplicationDateTimeEntity ?? current?.StartApplicationDateTimeEntity)?.RunningDateTime ?? now;
                running.ApplicationEndTime = end > running.ApplicationStartTime ? end : running.ApplicationStartTime;
                if (running.MatchDetails == applicationName)
                {
                    return;
                }
            }

            streams.RunningActivityLogAppEntity = null;
            if (string.IsNullOrEmpty(applicationName))
            {
                return;
            }

            var rule = _inMemoryDb.TrackerConfigFromServer?.BehaviourRules?
                .FirstOrDefault(x => !string.IsNullOrEmpty(x.LookUpWord) && applicationName.Contains(x.LookUpWord, StringComparison.OrdinalIgnoreCase));
            var span = new ActivityLogAppEntity
            {
                Id = Guid.NewGuid(),
                UserId = current.UserId,
                TimeSheetDate = current.TimeSheetDate,
                ApplicationStartTime = now,
                ApplicationEndTime = now,
                MatchDetails = applicationName,
                RuleId = rule?.RuleId,
                ApplicationId = rule?.ApplicationId,
                MatchedBehaviourRuleLookUpWord = rule?.LookUpWord,
                IsBehaviourRuleApplicabilityByCategory = rule?.IsBehaviourRuleApplicabilityByCategory,
                TimeFocus = rule?.TimeFocus,
                TimeActive = rule?.TimeActive,
                ActionInstantly = rule?.ActionInstantly,
                ActionFrequency = rule?.ActionFrequency,
                ActionTimeOut = rule?.ActionTimeOut
            };
            streams.ActivityLogDbEntities[span.Id] = span;
            streams.RunningActivityLogAppEntity = span;
            _loggingManager.Info($"Active application: {span}");
        }

        private void OnTrackingTick()
        {
            Utilities.TryCatch("Tracking tick", () =>
            {
                RecordActiveApplication();
                var runningActivity = _inMemoryDb.ActivityStreamsForSyncAppEntity?.RunningActivityLogAppEntity;
                if (!_inMemoryDb.TrackingInProgress || runningActivity == null)
                {
                    return;
                }
                var command = _unityContainer.Resolve<CheckApplicationBehaviorViolationCommand>();
                command.Payload = runningActivity;
                command.Description = $"Tracking tick for {runningActivity.MatchedBehaviourRuleLookUpWord}";
                _unityContainer.Resolve<ICydaRelCommandManager>(CydaRelCommandManager.MainQueue).QueueCommandForExecution(command);
            });
        }
    }
}
