using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using Unity;

namespace CydaRel.Tracker.Core.InMemoryDatabase
{
    /// <summary>
    /// The client's in-memory state, shared through the container. Every setter raises
    /// PropertyChanged under the property's name, so views and services follow replacements.
    /// </summary>
    public class InMemoryDb : IInMemoryDb, ITaskTrackerMemory
    {
        private TrackerConfigFromServerModel _trackerConfigFromServer;
        private UserContextAppEntity _userContextAppEntity;
        private DeviceContextAppEntity _deviceContextAppEntity;
        private TimeSummaryAppEntity _timeSummaryAppEntity;
        private TimeBreakDetailsAppEntity _timeBreakDetailsAppEntity;
        private List<DayActivitySummaryModel> _dayActivitySummaryModels = new List<DayActivitySummaryModel>();
        private FixedBreakTimings _fixedBreakTimings;
        private FixedBreakTimings _currentRunningFixedBreak;
        private bool _isCurrentlyOnFixedBreak;
        private IdleConstructionIdleLogEntityModel _idleConstructionIdleLogEntity;
        private bool _trackingInProgress;
        private bool _isExitInProgress;
        private bool _isUserLogout;
        private string _currentStatusCheckingColor;
        private bool _isSyncToServerInProgress;
        private ActivityStreamsForSyncAppEntityModel _activityStreamsForSyncAppEntity = new ActivityStreamsForSyncAppEntityModel();
        private List<ApplicationTimeRestrictionViolatedAppModel> _applicationTimeRestrictionViolatedApplications = new List<ApplicationTimeRestrictionViolatedAppModel>();
        private List<TrackerEventModel> _trackerEventModels = new List<TrackerEventModel>();
        private List<WorkMatrixViolationReasons> _workMatrixViolationReasons = new List<WorkMatrixViolationReasons>();
        private List<WorkTimeMatrixAppModel> _workTimeMatrixResponseModel = new List<WorkTimeMatrixAppModel>();
        private bool _canAskForViolationResponse;
        private TaskSessionAppEntity _currentTaskSession;
        private EttUserContextModel _ettUserContext;
        private TaskCacheModel _taskCache;

        public event PropertyChangedEventHandler PropertyChanged;

        public TrackerConfigFromServerModel TrackerConfigFromServer
        {
            get => _trackerConfigFromServer;
            set => SetAndRaise(ref _trackerConfigFromServer, value);
        }

        public UserContextAppEntity UserContextAppEntity
        {
            get => _userContextAppEntity;
            set => SetAndRaise(ref _userContextAppEntity, value);
        }

        public DeviceContextAppEntity DeviceContextAppEntity
        {
            get => _deviceContextAppEntity;
            set => SetAndRaise(ref _deviceContextAppEntity, value);
        }

        public TimeSummaryAppEntity TimeSummaryAppEntity
        {
            get => _timeSummaryAppEntity;
            set => SetAndRaise(ref _timeSummaryAppEntity, value);
        }

        public TimeBreakDetailsAppEntity TimeBreakDetailsAppEntity
        {
            get => _timeBreakDetailsAppEntity;
            set => SetAndRaise(ref _timeBreakDetailsAppEntity, value);
        }

        public List<DayActivitySummaryModel> DayActivitySummaryModels
        {
            get => _dayActivitySummaryModels;
            set => SetAndRaise(ref _dayActivitySummaryModels, value);
        }

        public FixedBreakTimings FixedBreakTimings
        {
            get => _fixedBreakTimings;
            set => SetAndRaise(ref _fixedBreakTimings, value);
        }

        public FixedBreakTimings CurrentRunningFixedBreak
        {
            get => _currentRunningFixedBreak;
            set => SetAndRaise(ref _currentRunningFixedBreak, value);
        }

        public bool IsCurrentlyOnFixedBreak
        {
            get => _isCurrentlyOnFixedBreak;
            set => SetAndRaise(ref _isCurrentlyOnFixedBreak, value);
        }

        public IdleConstructionIdleLogEntityModel IdleConstructionIdleLogEntity
        {
            get => _idleConstructionIdleLogEntity;
            set => SetAndRaise(ref _idleConstructionIdleLogEntity, value);
        }

        public bool TrackingInProgress
        {
            get => _trackingInProgress;
            set => SetAndRaise(ref _trackingInProgress, value);
        }

        public bool IsExitInProgress
        {
            get => _isExitInProgress;
            set
            {
                SetAndRaise(ref _isExitInProgress, value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsTrackerTransitionInProgress)));
            }
        }

        public bool IsTrackerTransitionInProgress => IsExitInProgress;

        [Unity.Dependency]
        public IStatusCounterProvider StatusCounterProvider { get; set; }

        public bool IsUserLogout
        {
            get => _isUserLogout;
            set => SetAndRaise(ref _isUserLogout, value);
        }

        public bool IsSyncToServerInProgress
        {
            get => _isSyncToServerInProgress;
            set => SetAndRaise(ref _isSyncToServerInProgress, value);
        }

        public string CurrentStatusCheckingColor
        {
            get => _currentStatusCheckingColor;
            set => SetAndRaise(ref _currentStatusCheckingColor, value);
        }

        public ConcurrentDictionary<Guid, DigitalOceanSpacesConnectionModel> DigitalOceanSpacesConnection { get; } =
            new ConcurrentDictionary<Guid, DigitalOceanSpacesConnectionModel>();

        public ActivityStreamsForSyncAppEntityModel ActivityStreamsForSyncAppEntity
        {
            get => _activityStreamsForSyncAppEntity;
            set => SetAndRaise(ref _activityStreamsForSyncAppEntity, value);
        }

        public List<ApplicationTimeRestrictionViolatedAppModel> ApplicationTimeRestrictionViolatedApplications
        {
            get => _applicationTimeRestrictionViolatedApplications;
            set => SetAndRaise(ref _applicationTimeRestrictionViolatedApplications, value);
        }

        public List<TrackerEventModel> TrackerEventModels
        {
            get => _trackerEventModels;
            set => SetAndRaise(ref _trackerEventModels, value);
        }

        public void AddTrackerEvent(string alertName)
        {
            TrackerEventModels.Add(new TrackerEventModel { UserId = UserContextAppEntity?.UserId, TimeSheetDate = TimeSummaryAppEntity?.DisplayTimeSheetDate ?? DateTime.Today, AlertDateTime = ApplicationUnityConfig.UnityContainer.Resolve<IApplicationDateTimeService>().GetCurrentUtcDateTime().RunningDateTime.ToLocalTime(), AlertName = alertName });
        }

        public List<WorkMatrixViolationReasons> WorkMatrixViolationReasons
        {
            get => _workMatrixViolationReasons;
            set => SetAndRaise(ref _workMatrixViolationReasons, value);
        }

        public List<WorkTimeMatrixAppModel> WorkTimeMatrixResponseModel
        {
            get => _workTimeMatrixResponseModel;
            set => SetAndRaise(ref _workTimeMatrixResponseModel, value);
        }

        public bool CanAskForViolationResponse
        {
            get => _canAskForViolationResponse;
            set => SetAndRaise(ref _canAskForViolationResponse, value);
        }

        public TaskSessionAppEntity CurrentTaskSession
        {
            get => _currentTaskSession;
            set => SetAndRaise(ref _currentTaskSession, value);
        }

        public EttUserContextModel EttUserContext
        {
            get => _ettUserContext;
            set => SetAndRaise(ref _ettUserContext, value);
        }

        public TaskCacheModel TaskCache
        {
            get => _taskCache;
            set => SetAndRaise(ref _taskCache, value);
        }

        /// <summary>
        /// Each work-hours entry is a shift that opens on its day of week (DayOfWeekEnum, as
        /// System.DayOfWeek: Sunday is 0) at the local start time and closes at the local end
        /// time, on the next day when the end is not after the start. Local here is the entry's
        /// own offset from UTC. The start is included and the end excluded. Without a
        /// configuration or work hours there is no shift. Example: Monday 09:00–17:00 at offset
        /// +60 is active from 08:00 to 16:00 UTC on Mondays.
        /// </summary>
        public bool IsThereAnActiveShiftNow(ApplicationDateTimeEntity applicationDateTimeEntity = null)
        {
            var workHours = TrackerConfigFromServer?.WorkHours;
            if (workHours == null || workHours.Count == 0)
                return false;

            var nowUtc = applicationDateTimeEntity?.RunningDateTime ?? DateTime.UtcNow;
            foreach (var workingHours in workHours)
            {
                var startLocal = workingHours?.WorkStartLocalTime;
                var endLocal = workingHours?.WorkEndLocalTime;
                if (startLocal == null || endLocal == null)
                    continue;

                var nowLocal = nowUtc.AddMinutes(workingHours.TimeZoneOffset);
                // A shift that crosses midnight may have opened on the previous local day.
                for (var daysBack = 0; daysBack <= 1; daysBack++)
                {
                    var shiftDay = nowLocal.Date.AddDays(-daysBack);
                    if ((int)shiftDay.DayOfWeek != workingHours.DayOfWeekEnum)
                        continue;

                    var shiftStart = shiftDay + startLocal.Value;
                    var shiftEnd = shiftDay + endLocal.Value;
                    if (shiftEnd <= shiftStart)
                        shiftEnd = shiftEnd.AddDays(1);

                    if (nowLocal >= shiftStart && nowLocal < shiftEnd)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tracking is on once the server configuration is known, unless its settings say the site
        /// disabled it.
        /// </summary>
        public bool IsTrackingEnabled()
        {
            var trackerConfigFromServer = TrackerConfigFromServer;
            if (trackerConfigFromServer == null)
                return false;

            return trackerConfigFromServer.TrackerSettings?.IsTrackingEnabled != false;
        }

        private void SetAndRaise<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
