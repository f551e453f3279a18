using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Newtonsoft.Json;
using Unity;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The tracker's home: its status, the pause and resume choices (a timed pause of 15 or 30 minutes, a break
    /// with a reason and its questions, finishing the day) and the tabs below them. Pausing and resuming go to the
    /// day's activity summary service; the tabs load their own view models when opened.
    /// </summary>
    public class TrackingRepresentationViewModel : BreakQuestionsViewModelBase, ITrackingRepresentationViewModel
    {
        private const string HomeView = "Home";
        private const string SummaryView = "Summary";
        private const string AppSummaryView = "AppSummary";
        private const string EventsView = "Events";
        private const string SettingsView = "Settings";
        private const string MyActivityView = "MyActivity";
        private const string MoreOptionsView = "MoreOptions";

        private readonly ILoggingManager _loggingManager;
        private readonly IDayActivitySummaryService _dayActivitySummaryService;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly IConfigManager _configManager;
        private readonly IUnityContainer _unityContainer;
        private readonly Timer _countdownTimer;
        private ObservableCollection<BreakQuestion> _currentBreakQuestions = new ObservableCollection<BreakQuestion>();
        private string _selectedView = HomeView;
        private bool _areBreakOptionsVisible;
        private bool _areResumeOptionsVisible;
        private int _resumeChipMinutes;
        private bool _takeBreakCommandActive;
        private bool _finishCommandActive;
        private DateTime? _resumeAtUtc;
        private DateTime? _finishAtUtc;
        private BreakReasonsModel _selectedBreakReason;
        private string _breakOptionValidationMessage;
        private string _currentStatusDisplay;

        public TrackingRepresentationViewModel(IInMemoryDb inMemoryDb, ILoggingManager loggingManager, IDayActivitySummaryService dayActivitySummaryService,
            IApplicationDateTimeService applicationDateTimeService, IConfigManager configManager, IUnityContainer unityContainer)
        {
            InMemoryDb = inMemoryDb;
            _loggingManager = loggingManager;
            _dayActivitySummaryService = dayActivitySummaryService;
            _applicationDateTimeService = applicationDateTimeService;
            _configManager = configManager;
            _unityContainer = unityContainer;

            ResumeCommand = new RelayCommand(ResumeCommandHandler);
            StartCommand = new RelayCommand(ResumeCommandHandler);
            PauseCommand = new RelayCommand(PauseCommandHandler);
            ShowBreakOptionsCommand = new RelayCommand(() => AreBreakOptionsVisible = true);
            ResumeAfterAPeriodCommand = new RelayCommand(ResumeAfterAPeriodCommandHandler);
            TakeBreakCommand = new RelayCommand(TakeBreakCommandHandler);
            FinishCommand = new RelayCommand(FinishCommandHandler);
            BreakReasonSelectionCommand = new RelayCommand(BreakReasonSelectionCommandHandler);

            // The countdowns of a timed pause and of the finished day are redrawn every second while one runs.
            _countdownTimer = new Timer(_ => OnCountdownTick(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            InMemoryDb.PropertyChanged += OnInMemoryDbPropertyChanged;
            RefreshView();
        }

        #region Events

        public event EventHandler SwitchToHomeViewEventHandler;

        public event EventHandler BreakOptionsEnableHandler;

        public event EventHandler BreakOptionsResetHandler;

        #endregion

        #region Commands

        public RelayCommand ResumeCommand { get; }

        public RelayCommand StartCommand { get; }

        public RelayCommand PauseCommand { get; }

        public RelayCommand ShowBreakOptionsCommand { get; }

        public RelayCommand ResumeAfterAPeriodCommand { get; }

        public RelayCommand TakeBreakCommand { get; }

        public RelayCommand FinishCommand { get; }

        public RelayCommand BreakReasonSelectionCommand { get; }

        #endregion

        #region Properties

        public IInMemoryDb InMemoryDb { get; }

        public bool AbilityToFinish => InMemoryDb.TrackerConfigFromServer?.InteractiveModeSettings?.AbilityToFinish == true;

        public bool AbilityToPause => InMemoryDb.TrackingInProgress && InMemoryDb.TrackerConfigFromServer?.InteractiveModeSettings?.AbilityToPause == true;

        public bool AbilityToResume => !InMemoryDb.TrackingInProgress;

        public bool AbilityToSelectBreakReasons => InMemoryDb.TrackerConfigFromServer?.InteractiveModeSettings?.AbilityToSelectBreakReasons == true;

        public bool AreBreakOptionsVisible
        {
            get => _areBreakOptionsVisible;
            set
            {
                _areBreakOptionsVisible = value;
                OnPropertyChanged(nameof(AreBreakOptionsVisible));
                RaiseViewVisibilities();
            }
        }

        /// <summary>
        /// True while tracking is paused by the user: the timed-resume, break and finish choices show.
        /// </summary>
        public bool AreResumeOptionsVisible
        {
            get => _areResumeOptionsVisible;
            private set
            {
                _areResumeOptionsVisible = value;
                OnPropertyChanged(nameof(AreResumeOptionsVisible));
                OnPropertyChanged(nameof(CanTakeBreak));
            }
        }

        public bool EligibleForAutoResume => AreResumeOptionsVisible;

        public bool ResumeAfterAPeriodCommandActive => _resumeChipMinutes > 0;

        public bool ResumeAfterAPeriodCommand15MinsActive => _resumeChipMinutes == 15;

        public bool ResumeAfterAPeriodCommand30MinsActive => _resumeChipMinutes == 30;

        public bool TakeBreakCommandActive
        {
            get => _takeBreakCommandActive;
            private set
            {
                _takeBreakCommandActive = value;
                OnPropertyChanged(nameof(TakeBreakCommandActive));
            }
        }

        public bool FinishCommandActive
        {
            get => _finishCommandActive;
            private set
            {
                _finishCommandActive = value;
                OnPropertyChanged(nameof(FinishCommandActive));
            }
        }

        public bool CanTakeBreak => AreResumeOptionsVisible && AbilityToFinish;

        public bool HideStatusHeader => string.IsNullOrEmpty(CurrentStatusDisplay);

        /// <summary>
        /// The work-location choice of hybrid workers; no configuration here offers it.
        /// </summary>
        public bool ShowHybridWork { get; set; }

        public string CurrentStatusDisplay
        {
            get => _currentStatusDisplay;
            private set
            {
                _currentStatusDisplay = value;
                InMemoryDb.StatusCounterProvider.CurrentStatusDisplay = value;
                OnPropertyChanged(nameof(CurrentStatusDisplay));
                OnPropertyChanged(nameof(HideStatusHeader));
            }
        }

        public string ResumeCountdown => Countdown(_resumeAtUtc);

        public string FinishCountdown => Countdown(_finishAtUtc);

        public bool IsAppSummaryEnabled => InMemoryDb.TrackerConfigFromServer?.TrackerFeatures?.ViewDetailedActivity == true;

        public bool ViewLevel1ActivityData => IsAppSummaryEnabled;

        public bool IsHomeVisible => _selectedView == HomeView && !AreBreakOptionsVisible;

        public bool IsSettingsVisible => _selectedView == SettingsView && !AreBreakOptionsVisible;

        public bool IsMyActivityVisible => _selectedView == MyActivityView && !AreBreakOptionsVisible;

        public bool IsSummaryVisible => _selectedView == SummaryView && !AreBreakOptionsVisible;

        public bool IsAppSummaryDetailsVisible => _selectedView == AppSummaryView && !AreBreakOptionsVisible;

        public bool IsEventsVisible => _selectedView == EventsView && !AreBreakOptionsVisible;

        public bool AreMoreOptionsVisible => _selectedView == MoreOptionsView && !AreBreakOptionsVisible;

        public bool IsReadOnlyViewVisible => false;

        public BreakReasonsModel SelectedBreakReason
        {
            get => _selectedBreakReason;
            set
            {
                _selectedBreakReason = value;
                OnPropertyChanged(nameof(SelectedBreakReason));
                OnPropertyChanged(nameof(IsBreakEnabled));
            }
        }

        public string BreakOptionValidationMessage
        {
            get => _breakOptionValidationMessage;
            set
            {
                _breakOptionValidationMessage = value;
                OnPropertyChanged(nameof(BreakOptionValidationMessage));
            }
        }

        public string UserTypedReason { get; set; }

        public bool IsOtherOptionSelected { get; set; }

        public override ObservableCollection<BreakQuestion> CurrentBreakQuestions
        {
            get => _currentBreakQuestions;
            set
            {
                if (_currentBreakQuestions != null)
                {
                    _currentBreakQuestions.CollectionChanged -= OnCurrentBreakQuestionsChanged;
                }

                _currentBreakQuestions = value ?? new ObservableCollection<BreakQuestion>();
                _currentBreakQuestions.CollectionChanged += OnCurrentBreakQuestionsChanged;
                OnPropertyChanged(nameof(CurrentBreakQuestions));
                RaiseQuestionProperties();
            }
        }

        public bool IsQuestionnaireActive => CurrentBreakQuestions.Count > 0;

        public bool IsBreakEnabled => SelectedBreakReason != null || !AbilityToSelectBreakReasons;

        #endregion

        #region Methods

        public void ResetResumeChipSelection()
        {
            _resumeChipMinutes = 0;
            _resumeAtUtc = null;
            TakeBreakCommandActive = false;
            RaiseChipProperties();
        }

        /// <summary>
        /// Fills the reasons from the server's configuration; a blank "Select Reason" row is not offered.
        /// </summary>
        public void LoadBreakReasons()
        {
            Utilities.TryCatch("Loading the break reasons", () =>
            {
                AllBreakReasons = InMemoryDb.TrackerConfigFromServer?.BreakReasons?.ToList() ?? new List<BreakReasonsModel>();
                ApplySearchForBreakOptions(null);
            });
        }

        /// <summary>
        /// Reads the tracker's state again: status text and colour, which choices are offered.
        /// </summary>
        public void RefreshView()
        {
            Utilities.TryCatch("Refreshing the tracking representation", () =>
            {
                var status = InMemoryDb.UserContextAppEntity == null ? TrackerStatusEnum.Offline : _dayActivitySummaryService.GetTheCurrentStatus();
                CurrentStatusDisplay = status switch
                {
                    TrackerStatusEnum.Working => "Working",
                    TrackerStatusEnum.Idle => "Idle",
                    TrackerStatusEnum.Break => "On Break",
                    _ => "Offline"
                };
                InMemoryDb.CurrentStatusCheckingColor = status switch
                {
                    TrackerStatusEnum.Working => "#29B8AE",
                    TrackerStatusEnum.Idle => "#FF3333",
                    TrackerStatusEnum.Break => "#D57F29",
                    _ => "#92908F"
                };
                AreResumeOptionsVisible = !InMemoryDb.TrackingInProgress && InMemoryDb.UserContextAppEntity != null;
                OnPropertyChanged(nameof(AbilityToFinish));
                OnPropertyChanged(nameof(AbilityToPause));
                OnPropertyChanged(nameof(AbilityToResume));
                OnPropertyChanged(nameof(AbilityToSelectBreakReasons));
                OnPropertyChanged(nameof(IsAppSummaryEnabled));
                OnPropertyChanged(nameof(ViewLevel1ActivityData));
                OnPropertyChanged(nameof(EligibleForAutoResume));
                OnPropertyChanged(nameof(IsBreakEnabled));
            });
        }

        public void LoadTimerDetails()
        {
            ShowView(HomeView);
            RefreshView();
        }

        public void LoadSummaryDetails()
        {
            ShowView(SummaryView);
            _unityContainer.Resolve<IDayActivitySummaryViewModel>().LoadSummaryDetailsForTheDay();
        }

        public void LoadAppSummaryDetails()
        {
            ShowView(AppSummaryView);
            _unityContainer.Resolve<IAppSummaryViewModel>().LoadAppSummaryDetailsForTheDay();
        }

        public void LoadEventsDetails()
        {
            ShowView(EventsView);
            _unityContainer.Resolve<ITimeEventsViewModel>().LoadEventsForTheDay();
        }

        public void LoadSettings()
        {
            ShowView(SettingsView);
            _unityContainer.Resolve<IWorkingHoursViewModel>().LoadWorkingHours();
        }

        public void LoadActivityDetails()
        {
            ShowView(MyActivityView);
            _unityContainer.Resolve<IMyActivityViewModel>().LoadMyActivityDetailsForTheDay();
        }

        public void LoadMoreOptions()
        {
            ShowView(MoreOptionsView);
        }

        private void ShowView(string view)
        {
            Utilities.TryCatch($"Showing the {view} view", () =>
            {
                _selectedView = view;
                if (_areBreakOptionsVisible)
                {
                    _areBreakOptionsVisible = false;
                    OnPropertyChanged(nameof(AreBreakOptionsVisible));
                }

                RaiseViewVisibilities();
            });
        }

        private void ResumeCommandHandler()
        {
            Utilities.TryCatch("Resume CydaRel Handler", () =>
            {
                ResetResumeChipSelection();
                FinishCommandActive = false;
                _finishAtUtc = null;
                AreBreakOptionsVisible = false;
                // With no break running there is nothing to resume: the tracking starts.
                if (_dayActivitySummaryService.GetTheCurrentStatus() == TrackerStatusEnum.Break)
                {
                    _dayActivitySummaryService.ResumeAsync(true, _applicationDateTimeService.GetCurrentUtcDateTime(), "User resumed");
                }
                else
                {
                    // As the task tracker's start does: the activity controller tracks, the engine totals the day.
                    _unityContainer.Resolve<IActivityController>().StartTracking(true, _applicationDateTimeService.GetCurrentUtcDateTime(), "User started");
                    _unityContainer.Resolve<ITimeSummaryCalculationEngine>().StartTrackingTimeCalculation();
                }
                RefreshView();
                // The tabs go back to Home (their handler loads the home view).
                SwitchToHomeViewEventHandler?.Invoke(this, EventArgs.Empty);
            });
        }

        private void PauseCommandHandler()
        {
            Utilities.TryCatch("Pause CydaRel Handler", () =>
            {
                // Where the company asks for break reasons the break options open first (as WelcomeControlViewModel's pause
                // does): the break starts from them with its reason.
                if (AbilityToSelectBreakReasons)
                {
                    LoadBreakReasons();
                    BreakOptionsResetHandler?.Invoke(this, EventArgs.Empty);
                    AreBreakOptionsVisible = true;
                    return;
                }

                Pause(TimeSpan.FromMinutes(_configManager.DefaultPausePeriod), null, "User paused");
            });
        }

        /// <summary>
        /// The parameter is the pause in minutes: 15 or 30, as a number (Avalonia views) or a string (Forms views).
        /// </summary>
        private void ResumeAfterAPeriodCommandHandler(object parameter)
        {
            Utilities.TryCatch("Resume after a period", () =>
            {
                var minutes = Convert.ToInt32(parameter);
                _resumeChipMinutes = minutes;
                _resumeAtUtc = DateTime.UtcNow.AddMinutes(minutes);
                TakeBreakCommandActive = false;
                FinishCommandActive = false;
                RaiseChipProperties();
                Pause(TimeSpan.FromMinutes(minutes), null, $"User paused for {minutes} minutes");
            });
        }

        private void TakeBreakCommandHandler()
        {
            Utilities.TryCatch("Take a break", () =>
            {
                ResetResumeChipSelection();
                TakeBreakCommandActive = true;
                LoadBreakReasons();
                BreakOptionsResetHandler?.Invoke(this, EventArgs.Empty);
                AreBreakOptionsVisible = true;
            });
        }

        /// <summary>
        /// Finishes the working day: tracking pauses until the end of the local day.
        /// </summary>
        private void FinishCommandHandler()
        {
            Utilities.TryCatch("Finish the day", () =>
            {
                ResetResumeChipSelection();
                FinishCommandActive = true;
                var untilEndOfDay = DateTime.Today.AddDays(1) - DateTime.Now;
                _finishAtUtc = DateTime.UtcNow.Add(untilEndOfDay);
                AreBreakOptionsVisible = false;
                Pause(untilEndOfDay, null, "User finished the day");
            });
        }

        /// <summary>
        /// Takes the break for the reason picked, once the reason and its questions are answered.
        /// </summary>
        private void BreakReasonSelectionCommandHandler()
        {
            Utilities.TryCatch("Break reason selected", () =>
            {
                if (AbilityToSelectBreakReasons && SelectedBreakReason == null)
                {
                    BreakOptionValidationMessage = "Please select a reason.";
                    return;
                }

                if (IsOtherOptionSelected && string.IsNullOrWhiteSpace(UserTypedReason))
                {
                    BreakOptionValidationMessage = "Please give the description.";
                    return;
                }

                var unanswered = CurrentBreakQuestions.FirstOrDefault(x => x.IsDescriptive ? string.IsNullOrWhiteSpace(x.Answer) : x.SelectedOption == null);
                if (unanswered != null)
                {
                    BreakOptionValidationMessage = "Please answer all the questions.";
                    CurrentQuestionIndex = CurrentBreakQuestions.IndexOf(unanswered);
                    return;
                }

                LocalBreakOptionResponseModel.Clear();
                LocalBreakOptionResponseModel.AddRange(CurrentBreakQuestions);
                BreakOptionValidationMessage = null;
                // A reason without a description (the description box left empty) goes by its name.
                var reason = string.IsNullOrWhiteSpace(SelectedBreakReason?.Description) ? SelectedBreakReason?.BreakReason ?? UserTypedReason : SelectedBreakReason.Description;
                AreBreakOptionsVisible = false;
                Pause(TimeSpan.FromMinutes(_configManager.DefaultPausePeriod), reason, "User took a break", SelectedBreakReason?.Id);
                // The break keeps the answers to its reason's questions.
                var breakStretch = _dayActivitySummaryService.GetTheMostRecentActivity();
                if (breakStretch?.TrackerStatus == TrackerStatusEnum.Break && breakStretch.EndApplicationDateTimeEntity == null && breakStretch.BreakReason == reason)
                {
                    breakStretch.BreakQuestionAndAnswerJson = LocalBreakOptionResponseModel.Count > 0 ? JsonConvert.SerializeObject(LocalBreakOptionResponseModel) : null;
                }
                SwitchToHomeViewEventHandler?.Invoke(this, EventArgs.Empty);
            });
        }

        private void Pause(TimeSpan pauseAmount, string breakReason, string reason, Guid? breakReasonId = null)
        {
            _dayActivitySummaryService.PauseAsync(new PauseCommandEventArgs(_applicationDateTimeService.GetCurrentUtcDateTime(), pauseAmount, breakReason) { BreakReasonId = breakReasonId }, reason);
            RefreshView();
        }

        private void OnCurrentBreakQuestionsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaiseQuestionProperties();
        }

        protected override void ClearValidationMessage()
        {
            BreakOptionValidationMessage = null;
        }

        protected override void RaiseQuestionProperties()
        {
            base.RaiseQuestionProperties();
            OnPropertyChanged(nameof(IsQuestionnaireActive));
        }

        private void RaiseChipProperties()
        {
            OnPropertyChanged(nameof(ResumeAfterAPeriodCommandActive));
            OnPropertyChanged(nameof(ResumeAfterAPeriodCommand15MinsActive));
            OnPropertyChanged(nameof(ResumeAfterAPeriodCommand30MinsActive));
            OnPropertyChanged(nameof(EligibleForAutoResume));
            OnPropertyChanged(nameof(ResumeCountdown));
        }

        private void RaiseViewVisibilities()
        {
            OnPropertyChanged(nameof(IsHomeVisible));
            OnPropertyChanged(nameof(IsSettingsVisible));
            OnPropertyChanged(nameof(IsMyActivityVisible));
            OnPropertyChanged(nameof(IsSummaryVisible));
            OnPropertyChanged(nameof(IsAppSummaryDetailsVisible));
            OnPropertyChanged(nameof(IsEventsVisible));
            OnPropertyChanged(nameof(AreMoreOptionsVisible));
        }

        private void OnCountdownTick()
        {
            if (_resumeAtUtc != null)
            {
                OnPropertyChanged(nameof(ResumeCountdown));
            }

            if (_finishAtUtc != null)
            {
                OnPropertyChanged(nameof(FinishCountdown));
            }
        }

        private static string Countdown(DateTime? untilUtc)
        {
            if (untilUtc == null)
            {
                return string.Empty;
            }

            var left = untilUtc.Value - DateTime.UtcNow;
            return left <= TimeSpan.Zero ? "00:00" : left.ToString(left.TotalHours >= 1 ? @"hh\:mm\:ss" : @"mm\:ss");
        }

        private void OnInMemoryDbPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IInMemoryDb.TrackingInProgress) || e.PropertyName == nameof(IInMemoryDb.UserContextAppEntity)
                || e.PropertyName == nameof(IInMemoryDb.DayActivitySummaryModels))
            {
                RefreshView();
            }
            else if (e.PropertyName == nameof(IInMemoryDb.TrackerConfigFromServer))
            {
                LoadBreakReasons();
                RefreshView();
                // Another configuration may offer other tabs.
                BreakOptionsEnableHandler?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
