using System;
using System.Collections.Generic;
using System.Linq;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The Time tab: the signed-in user's activity periods of the day, newest first.
    /// </summary>
    public class DayActivitySummaryViewModel : ViewModelBase, IDayActivitySummaryViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private List<DayActivitySummaryDisplayModel> _dayActivitySummaryModels = new List<DayActivitySummaryDisplayModel>();

        public DayActivitySummaryViewModel(IInMemoryDb inMemoryDb, IApplicationDateTimeService applicationDateTimeService)
        {
            _inMemoryDb = inMemoryDb;
            _applicationDateTimeService = applicationDateTimeService;
            RefreshCommand = new RelayCommand(LoadSummaryDetailsForTheDay);
        }

        public RelayCommand RefreshCommand { get; }

        public List<DayActivitySummaryDisplayModel> DayActivitySummaryModels
        {
            get => _dayActivitySummaryModels;
            set
            {
                _dayActivitySummaryModels = value;
                OnPropertyChanged(nameof(DayActivitySummaryModels));
                OnPropertyChanged(nameof(IsSummaryAvailable));
            }
        }

        public bool IsSummaryAvailable => DayActivitySummaryModels.Count > 0;

        public void LoadSummaryDetailsForTheDay()
        {
            Utilities.TryCatch("Loading the day's activity summary", () =>
            {
                var userId = _inMemoryDb.UserContextAppEntity?.UserId;
                DayActivitySummaryModels = (_inMemoryDb.DayActivitySummaryModels ?? new List<DayActivitySummaryModel>())
                    .Where(x => x.UserId == userId && x.StartApplicationDateTimeEntity != null && x.TimeSheetDate.Date == DateTime.Today)
                    .OrderByDescending(x => x.StartApplicationDateTimeEntity.RunningDateTime)
                    .Select(x => new DayActivitySummaryDisplayModel
                    {
                        StartTimeUtc = x.StartApplicationDateTimeEntity,
                        EndTimeUtc = x.EndApplicationDateTimeEntity,
                        DisplayStatus = x.TrackerStatus == TrackerStatusEnum.Break && !string.IsNullOrWhiteSpace(x.BreakReason)
                            ? $"{x.TrackerStatus} ({x.BreakReason})"
                            : x.TrackerStatus.ToString(),
                        // An open period counts up to now by the application clock.
                        TimeInMilliseconds = (long)((x.EndApplicationDateTimeEntity?.RunningDateTime ?? _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime)
                                                    - x.StartApplicationDateTimeEntity.RunningDateTime).TotalMilliseconds,
                        StatusRepresentingRowBackgroundColor = x.TrackerStatus switch
                        {
                            TrackerStatusEnum.Working => "#E6F7F6",
                            TrackerStatusEnum.Idle => "#FFE6E6",
                            TrackerStatusEnum.Break => "#FBEFE3",
                            _ => "#F2F2F2"
                        }
                    })
                    .ToList();
            });
        }
    }
}
