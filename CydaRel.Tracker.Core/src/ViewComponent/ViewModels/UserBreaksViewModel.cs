/*
 * Backs a view that lists the current user's breaks for one selected day, with commands to step
 * that day forward or back and to start a pause. Setting TimesheetDate drives the view: it
 * notifies, re-filters the in-memory day activity summaries into UserBreaks, updates the
 * empty-list flag, and shows the pause control only for today. The constructor subscribes to the
 * database and its break-details entity so their later changes reach the same refresh. Each
 * command body and the refresh run inside Utilities.TryCatch with a label string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class UserBreaksViewModel : ViewModelBase, IUserBreaksViewModel
    {
        #region Private Fields

        private IInMemoryDb _inMemoryDb;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private DateTime? _timesheetDate;
        private List<DayActivitySummaryModel> _userBreaks;
        private readonly IDayActivitySummaryService _dayActivitySummaryService;
        private bool _noBreaksMessageVisibility;
        private readonly IConfigManager _configManager;
        /// <summary>
        /// Holds the break-details entity read once in the constructor; database change events do
        /// not re-read it.
        /// </summary>
        private TimeBreakDetailsAppEntity _breakDetails;
        private bool _pauseImageVisibility;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Subscriptions are made only for the database and break-details entity present now; with
        /// a null database the view model still builds, and UserBreaks stays an empty list.
        /// </summary>
        public UserBreaksViewModel(IInMemoryDb inMemoryDb, IDayActivitySummaryService dayActivitySummaryService, IConfigManager configManager, IApplicationDateTimeService applicationDateTimeService)
        {

            InMemoryDb = inMemoryDb;
            BreakDetails = inMemoryDb?.TimeBreakDetailsAppEntity;
            if (InMemoryDb != null)
            {
                InMemoryDb.PropertyChanged += OnInMemoryPropertyChanged;

                if (InMemoryDb.TimeBreakDetailsAppEntity != null)
                {
                    InMemoryDb.TimeBreakDetailsAppEntity.PropertyChanged += OnTimeBreakDetailsAppEntityChanged;
                }
            }

            NextDateCommand = new RelayCommand(NextDateBreaksCommandHandler);
            PauseCommand = new RelayCommand(PauseCommandHandler);
            PreviousDateCommand = new RelayCommand(PreviousDateBreaksCommandHandler);
            _dayActivitySummaryService = dayActivitySummaryService;
            _configManager = configManager;
            _applicationDateTimeService = applicationDateTimeService;

            // Assigned last so the setter's refresh runs with InMemoryDb already set; this first
            // assignment fills UserBreaks, the no-breaks flag and PauseImageVisibility for today.
            TimesheetDate = DateTime.Today;
        }

        #endregion Constructors

        #region Commands

        public RelayCommand NextDateCommand { get; }
        public RelayCommand PreviousDateCommand { get; }
        public RelayCommand PauseCommand { get; }
        #endregion Commands

        #region Public Properties

        /// <summary>
        /// The setter refreshes even when the value is unchanged. PauseImageVisibility needs exact
        /// equality with DateTime.Today: stepping forward one day from today sets it false, and
        /// stepping back sets it true again. A null date is queried as DateTime.MinValue and hides
        /// the pause control.
        /// </summary>
        public DateTime? TimesheetDate
        {
            get { return _timesheetDate; }
            set
            {
                _timesheetDate = value;
                OnPropertyChanged(nameof(TimesheetDate));
                RefreshBreakDetails();
                PauseImageVisibility = TimesheetDate == DateTime.Today;
            }
        }

        public IInMemoryDb InMemoryDb
        {
            get => _inMemoryDb;
            set
            {
                _inMemoryDb = value;
                OnPropertyChanged(nameof(InMemoryDb));
            }
        }

        public TimeBreakDetailsAppEntity BreakDetails
        {
            get { return _breakDetails; }
            set
            {
                _breakDetails = value;
                OnPropertyChanged(nameof(BreakDetails));
            }
        }

        public List<DayActivitySummaryModel> UserBreaks
        {
            get => _userBreaks;
            set
            {
                _userBreaks = value;
                OnPropertyChanged(nameof(UserBreaks));
            }
        }

        public bool NoBreaksMessageVisibility
        {
            get => _noBreaksMessageVisibility;
            set
            {
                _noBreaksMessageVisibility = value;
                OnPropertyChanged(nameof(NoBreaksMessageVisibility));
            }
        }

        public bool PauseImageVisibility
        {
            get => _pauseImageVisibility;
            set
            {
                _pauseImageVisibility = value;
                OnPropertyChanged(nameof(PauseImageVisibility));
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Reacts to any database property change but assigns only when TimesheetDate is null;
        /// because the constructor sets today, it normally changes nothing and triggers no refresh.
        /// </summary>
        private void OnInMemoryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TimesheetDate ??= DateTime.Today;
        }

        /// <summary>
        /// Any property change on the break-details entity, whichever property, re-runs the break
        /// query for the selected day.
        /// </summary>
        private void OnTimeBreakDetailsAppEntityChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshBreakDetails();
        }

        /// <summary>
        /// Keeps summaries with Break status for the current user whose start RunningDate falls on
        /// the selected day; both sides are formatted as yyyy-MM-dd, so times of day are ignored.
        /// Results are ordered newest first by StartApplicationDateTimeEntity.
        /// </summary>
        public void RefreshBreakDetails()
        {
            Utilities.TryCatch("Entering into User Breaks view", () =>
            {
                if (InMemoryDb?.DayActivitySummaryModels != null && InMemoryDb.UserContextAppEntity != null)
                {
                    UserBreaks = InMemoryDb.DayActivitySummaryModels
                        .Where(x => x.TrackerStatus == TrackerStatusEnum.Break && x.UserId == InMemoryDb.UserContextAppEntity.UserId
                        && x.StartApplicationDateTimeEntity.RunningDate.ToString("yyyy-MM-dd") == TimesheetDate.GetValueOrDefault().Date.ToString("yyyy-MM-dd"))
                        .OrderByDescending(x => x.StartApplicationDateTimeEntity).ToList();
                }
                else
                {
                    // Missing summaries or user context give an empty list rather than null.
                    UserBreaks = new List<DayActivitySummaryModel>();
                }


                // True when the list is null or empty; with three matching breaks Count is 3 and
                // the message is hidden.
                NoBreaksMessageVisibility = !(UserBreaks != null && UserBreaks.Count > 0);

            });
        }

        #endregion Public Methods

        #region Private Commands

        /// <summary>
        /// Goes through the TimesheetDate setter, so the list is re-queried; does nothing while the
        /// date is null.
        /// </summary>
        private void NextDateBreaksCommandHandler()
        {
            Utilities.TryCatch("Next date", () =>
            {
                if (TimesheetDate != null)
                {
                    TimesheetDate = TimesheetDate.Value.AddDays(1);
                }
            });
        }

        private void PreviousDateBreaksCommandHandler()
        {
            Utilities.TryCatch("Previous date", () =>
            {
                if (TimesheetDate != null)
                {
                    // AddDays(-1) moves to the day before.
                    TimesheetDate = TimesheetDate.Value.AddDays(-1);
                }
            });
        }

        /// <summary>
        /// Hides the no-breaks message, then requests a pause starting at the service's current UTC
        /// time and lasting DefaultPausePeriod minutes, so 15 gives a 15-minute TimeSpan; the third
        /// event argument is null.
        /// </summary>
        public void PauseCommandHandler()
        {
            Utilities.TryCatch("Pause CydaRel Handler", () =>
            {
                NoBreaksMessageVisibility = false;
                var pauseTime = _applicationDateTimeService.GetCurrentUtcDateTime();
                var pauseAmount = TimeSpan.FromMinutes(_configManager.DefaultPausePeriod);
                _dayActivitySummaryService.PauseAsync(new PauseCommandEventArgs(pauseTime, pauseAmount, null),"User paused");
            });
        }

        #endregion Private Commands
    }
}
