using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.ServerComponent.Ett;

namespace CydaRel.Tracker.Core.InMemoryDatabase.Interfaces
{
    /// <summary>
    /// The client's in-memory state. A change of any property is raised through PropertyChanged
    /// under the property's name.
    /// </summary>
    public interface IInMemoryDb : INotifyPropertyChanged
    {
        TrackerConfigFromServerModel TrackerConfigFromServer { get; set; }

        UserContextAppEntity UserContextAppEntity { get; set; }

        DeviceContextAppEntity DeviceContextAppEntity { get; set; }

        TimeSummaryAppEntity TimeSummaryAppEntity { get; set; }

        TimeBreakDetailsAppEntity TimeBreakDetailsAppEntity { get; set; }

        List<DayActivitySummaryModel> DayActivitySummaryModels { get; set; }

        FixedBreakTimings FixedBreakTimings { get; set; }

        FixedBreakTimings CurrentRunningFixedBreak { get; set; }

        bool IsCurrentlyOnFixedBreak { get; set; }

        IdleConstructionIdleLogEntityModel IdleConstructionIdleLogEntity { get; set; }

        bool TrackingInProgress { get; set; }

        bool IsExitInProgress { get; set; }

        bool IsUserLogout { get; set; }

        /// <summary>
        /// The colour (e.g. #29B8AE) of the tracker's current status, which the status frames and the highlighted rows take.
        /// </summary>
        string CurrentStatusCheckingColor { get; set; }

        /// <summary>
        /// True while a sync with the server runs.
        /// </summary>
        bool IsSyncToServerInProgress { get; set; }

        /// <summary>
        /// The container's status counters (status text, server time, last activity, sync), as the Mac views read them.
        /// </summary>
        IStatusCounterProvider StatusCounterProvider { get; }

        /// <summary>
        /// True while the tracker is leaving (exit in progress): the pause and resume choices give way to a spinner.
        /// </summary>
        bool IsTrackerTransitionInProgress { get; }

        ConcurrentDictionary<Guid, DigitalOceanSpacesConnectionModel> DigitalOceanSpacesConnection { get; }

        ActivityStreamsForSyncAppEntityModel ActivityStreamsForSyncAppEntity { get; set; }

        List<ApplicationTimeRestrictionViolatedAppModel> ApplicationTimeRestrictionViolatedApplications { get; set; }

        List<TrackerEventModel> TrackerEventModels { get; set; }

        /// <summary>
        /// Adds the event of an alert raised for the signed-in user now, on the timesheet day shown (the Events tab).
        /// </summary>
        void AddTrackerEvent(string alertName);

        List<WorkMatrixViolationReasons> WorkMatrixViolationReasons { get; set; }

        List<WorkTimeMatrixAppModel> WorkTimeMatrixResponseModel { get; set; }

        bool CanAskForViolationResponse { get; set; }

        /// <summary>
        /// True when the time (now when null) falls inside one of the configured work shifts.
        /// </summary>
        bool IsThereAnActiveShiftNow(ApplicationDateTimeEntity applicationDateTimeEntity = null);

        /// <summary>
        /// False without a server configuration or when the site has disabled tracking.
        /// </summary>
        bool IsTrackingEnabled();
    }
}
