using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Core.ActivityComponent
{
    /// <summary>
    /// Totals the signed-in user's working and idle stretches of the timesheet day into
    /// IInMemoryDb.TimeSummaryAppEntity, once a minute while tracking time is calculated. An open
    /// stretch counts up to now.
    /// </summary>
    public class TimeSummaryCalculationEngine : ITimeSummaryCalculationEngine
    {
        private static readonly TimeSpan CalculationPeriod = TimeSpan.FromMinutes(1);

        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly IDateCalendarService _dateCalendarService;
        private Timer _calculationTimer;

        public TimeSummaryCalculationEngine(IInMemoryDb inMemoryDb, IApplicationDateTimeService applicationDateTimeService,
            IDateCalendarService dateCalendarService)
        {
            _inMemoryDb = inMemoryDb;
            _applicationDateTimeService = applicationDateTimeService;
            _dateCalendarService = dateCalendarService;
        }

        public void StartTrackingTimeCalculation()
        {
            if (_calculationTimer == null)
            {
                // The first totals are there when this returns, so what follows the start reads the timesheet date.
                CalculateTimes();
                _calculationTimer = new Timer(_ => CalculateTimes(), null, CalculationPeriod, CalculationPeriod);
            }
        }

        public void StopTrackingTimeCalculation()
        {
            _calculationTimer?.Dispose();
            _calculationTimer = null;
        }

        public void CalculateTimes()
        {
            Utilities.TryCatch(nameof(TimeSummaryCalculationEngine) + " " + nameof(CalculateTimes), () =>
            {
                var userId = _inMemoryDb.UserContextAppEntity?.UserId;
                if (userId == null)
                {
                    return;
                }

                var now = _applicationDateTimeService.GetCurrentUtcDateTime();
                var timeSheetDate = _dateCalendarService.GetTimeSheetDateBasedOnTime(_inMemoryDb.TrackerConfigFromServer?.WorkHours, now).RunningDate;
                var calculated = GetTimeSummaryAppEntity(timeSheetDate, userId, _inMemoryDb.DayActivitySummaryModels);
                var current = _inMemoryDb.TimeSummaryAppEntity;
                // The same day is updated in place, so the day's finish time and listeners stay.
                if (current?.TimeSheetDate == null || current.TimeSheetDate.RunningDate != timeSheetDate)
                {
                    _inMemoryDb.TimeSummaryAppEntity = calculated;
                    return;
                }

                current.StartDateTimeEntity ??= calculated.StartDateTimeEntity;
                current.WorkingTimeInMilliseconds = calculated.WorkingTimeInMilliseconds;
                current.IdleTimeInMilliseconds = calculated.IdleTimeInMilliseconds;
            });
        }

        public TimeSummaryAppEntity GetTimeSummaryAppEntity(DateTime timeSheetDate, Guid? userId,
            List<DayActivitySummaryModel> dayActivitySummaryModels)
        {
            var now = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
            var stretches = (dayActivitySummaryModels ?? new List<DayActivitySummaryModel>())
                .Where(x => x.UserId == userId && x.TimeSheetDate.Date == timeSheetDate.Date && x.StartApplicationDateTimeEntity != null)
                .OrderBy(x => x.StartApplicationDateTimeEntity)
                .ToList();
            long Milliseconds(TrackerStatusEnum status) => stretches
                .Where(x => x.TrackerStatus == status)
                .Sum(x => (long)Math.Max(0, ((x.EndApplicationDateTimeEntity?.RunningDateTime ?? now) - x.StartApplicationDateTimeEntity.RunningDateTime).TotalMilliseconds));

            return new TimeSummaryAppEntity
            {
                TimeSheetDate = new ApplicationDateTimeEntity(timeSheetDate.Date, timeSheetDate.Date, false),
                DisplayTimeSheetDate = timeSheetDate.Date,
                StartDateTimeEntity = stretches.FirstOrDefault()?.StartApplicationDateTimeEntity,
                WorkingTimeInMilliseconds = Milliseconds(TrackerStatusEnum.Working),
                IdleTimeInMilliseconds = Milliseconds(TrackerStatusEnum.Idle)
            };
        }
    }
}
