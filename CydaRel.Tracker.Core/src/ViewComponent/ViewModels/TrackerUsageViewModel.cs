using System;
using System.ComponentModel;
using System.Linq;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The day's usage, added up from the day's activity periods in the in-memory database: time worked, time idle
    /// (inside and outside the user's shift) and when the first period started.
    /// </summary>
    public class TrackerUsageViewModel : ViewModelBase, ITrackerUsageViewModel
    {
        private readonly IApplicationDateTimeService _applicationDateTimeService;

        public TrackerUsageViewModel(IInMemoryDb inMemoryDb, IApplicationDateTimeService applicationDateTimeService)
        {
            InMemoryDb = inMemoryDb;
            _applicationDateTimeService = applicationDateTimeService;
            InMemoryDb.PropertyChanged += OnInMemoryDbPropertyChanged;
        }

        public IInMemoryDb InMemoryDb { get; }

        public bool canViewIdleTime => InMemoryDb.TrackerConfigFromServer?.TrackerFeatures?.ViewBreaksAndIdleTimes == true;

        public string FullName => InMemoryDb.UserContextAppEntity?.FirstName ?? InMemoryDb.UserContextAppEntity?.UserName;

        /// <summary>
        /// The usage is hidden until the day has an activity period.
        /// </summary>
        public bool IsUsageHidden => InMemoryDb.UserContextAppEntity == null;

        public string WorkedTime => Format(Duration(x => x.TrackerStatus == TrackerStatusEnum.Working));

        public string IdleTime => Format(Duration(x => x.TrackerStatus == TrackerStatusEnum.Idle));

        public string IdleOnWorkingTime => Format(Duration(x => x.TrackerStatus == TrackerStatusEnum.Idle && InMemoryDb.IsThereAnActiveShiftNow(x.StartApplicationDateTimeEntity)));

        public string IdleOnPersonalTime => Format(Duration(x => x.TrackerStatus == TrackerStatusEnum.Idle && !InMemoryDb.IsThereAnActiveShiftNow(x.StartApplicationDateTimeEntity)));

        public bool IsIdleInfoVisible => canViewIdleTime;

        public string StartedAt => TodaysActivities().OrderBy(x => x.StartApplicationDateTimeEntity.RunningDateTime).FirstOrDefault()
            ?.StartApplicationDateTimeEntity.RunningDateTime.ToLocalTime().ToString("hh:mm tt") ?? "--:--";

        private DayActivitySummaryModel[] TodaysActivities()
        {
            var userId = InMemoryDb.UserContextAppEntity?.UserId;
            return InMemoryDb.DayActivitySummaryModels?
                       .Where(x => x.UserId == userId && x.StartApplicationDateTimeEntity != null && x.TimeSheetDate.Date == DateTime.Today)
                       .ToArray()
                   ?? Array.Empty<DayActivitySummaryModel>();
        }

        /// <summary>
        /// An open period (no end yet) counts up to now by the application clock.
        /// </summary>
        private TimeSpan Duration(Func<DayActivitySummaryModel, bool> predicate)
        {
            return TodaysActivities().Where(predicate).Aggregate(TimeSpan.Zero, (total, x) =>
                total + ((x.EndApplicationDateTimeEntity?.RunningDateTime ?? _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime) - x.StartApplicationDateTimeEntity.RunningDateTime));
        }

        private static string Format(TimeSpan duration)
        {
            return $"{(int)duration.TotalHours:00}h {duration.Minutes:00}m";
        }

        private void OnInMemoryDbPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IInMemoryDb.DayActivitySummaryModels) || e.PropertyName == nameof(IInMemoryDb.UserContextAppEntity)
                || e.PropertyName == nameof(IInMemoryDb.TrackerConfigFromServer))
            {
                // Every figure is read from the same data: all of them are raised.
                OnPropertyChanged(null);
            }
        }
    }
}
