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
    /// The Activity tab: the signed-in user's application spans of the day (the activity logs kept for the next sync),
    /// in the order they began, each with its start time (local) and the time spent.
    /// </summary>
    public class MyActivityViewModel : ViewModelBase, IMyActivityViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;
        private List<MyActivityDisplayModel> _myActivityDisplayModels = new List<MyActivityDisplayModel>();

        public MyActivityViewModel(IInMemoryDb inMemoryDb)
        {
            _inMemoryDb = inMemoryDb;
        }

        public List<MyActivityDisplayModel> MyActivityDisplayModels
        {
            get => _myActivityDisplayModels;
            set
            {
                _myActivityDisplayModels = value;
                OnPropertyChanged(nameof(MyActivityDisplayModels));
            }
        }

        public void LoadMyActivityDetailsForTheDay()
        {
            Utilities.TryCatch("Loading the day's activity", () =>
            {
                var userId = _inMemoryDb.UserContextAppEntity?.UserId;
                MyActivityDisplayModels = (_inMemoryDb.ActivityStreamsForSyncAppEntity?.ActivityLogDbEntities?.Values.ToList() ?? new List<ActivityComponent.Models.ActivityLogAppEntity>())
                    .Where(x => x.UserId == userId && x.TimeSheetDate.Date == DateTime.Today)
                    .OrderBy(x => x.ApplicationStartTime)
                    .Select(x => new MyActivityDisplayModel
                    {
                        ApplicationName = x.MatchDetails,
                        StartTime = x.ApplicationStartTime.ToLocalTime(),
                        SpentTimeInMilliseconds = (long)(x.ApplicationEndTime - x.ApplicationStartTime).TotalMilliseconds
                    })
                    .ToList();
            });
        }
    }
}
