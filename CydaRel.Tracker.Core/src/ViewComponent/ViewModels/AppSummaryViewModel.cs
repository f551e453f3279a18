using System;
using System.Collections.Generic;
using System.Linq;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The Apps tab: the day's application activity of the signed-in user (the activity logs kept for the next
    /// sync), added up per application, longest first.
    /// </summary>
    public class AppSummaryViewModel : ViewModelBase, IAppSummaryViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;
        private List<AppSummaryDisplayModel> _appSummaryDisplayModels = new List<AppSummaryDisplayModel>();

        public AppSummaryViewModel(IInMemoryDb inMemoryDb)
        {
            _inMemoryDb = inMemoryDb;
        }

        public List<AppSummaryDisplayModel> AppSummaryDisplayModels
        {
            get => _appSummaryDisplayModels;
            set
            {
                _appSummaryDisplayModels = value;
                OnPropertyChanged(nameof(AppSummaryDisplayModels));
                OnPropertyChanged(nameof(IsAppSummaryDataVisible));
            }
        }

        public bool IsAppSummaryDataVisible => AppSummaryDisplayModels.Count > 0;

        public void LoadAppSummaryDetailsForTheDay()
        {
            Utilities.TryCatch("Loading the day's application summary", () =>
            {
                var userId = _inMemoryDb.UserContextAppEntity?.UserId;
                var activityLogs = _inMemoryDb.ActivityStreamsForSyncAppEntity?.ActivityLogDbEntities?.Values.ToList() ?? new List<ActivityComponent.Models.ActivityLogAppEntity>();
                AppSummaryDisplayModels = activityLogs
                    .Where(x => x.UserId == userId && x.TimeSheetDate.Date == DateTime.Today && !string.IsNullOrWhiteSpace(x.MatchDetails))
                    .GroupBy(x => x.MatchDetails)
                    .Select(x => new AppSummaryDisplayModel
                    {
                        AppDetails = new AppUsageDetailsModel
                        {
                            ProcessName = x.Key,
                            SpentTimeInMilliseconds = (long)x.Sum(y => (y.ApplicationEndTime - y.ApplicationStartTime).TotalMilliseconds)
                        }
                    })
                    .OrderByDescending(x => x.AppDetails.SpentTimeInMilliseconds)
                    .ToList();
            });
        }
    }
}
