using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Newtonsoft.Json;
using Unity;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The idle-time alert. "I was working" asks for a description of the work, "I took a break" for a reason (and
    /// the reason's questions). Submitting resumes tracking with the answer as the reason and closes the alert.
    /// </summary>
    public class IdleTimeConfirmationViewModel : BreakQuestionsViewModelBase, IIdleTimeConfirmationViewModel
    {
        private readonly ILoggingManager _loggingManager;
        private readonly IDayActivitySummaryService _dayActivitySummaryService;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly IUnityContainer _unityContainer;
        private ObservableCollection<BreakQuestion> _currentBreakQuestions = new ObservableCollection<BreakQuestion>();
        private bool _isWorkDescriptionVisible;
        private bool _isUserClickedYes;
        private bool _isIdleSplitScreenEnabled;
        private string _workDescription;
        private string _completeWorkingValidationMessage;
        private BreakReasonsModel _selectedBreakReason;

        public IdleTimeConfirmationViewModel(IInMemoryDb inMemoryDb, ILoggingManager loggingManager, IDayActivitySummaryService dayActivitySummaryService,
            IApplicationDateTimeService applicationDateTimeService, IUnityContainer unityContainer)
        {
            InMemoryDb = inMemoryDb;
            _loggingManager = loggingManager;
            _dayActivitySummaryService = dayActivitySummaryService;
            _applicationDateTimeService = applicationDateTimeService;
            _unityContainer = unityContainer;
            WorkingCommand = new RelayCommand(WorkingCommandHandler);
            NotWorkingCommand = new RelayCommand(NotWorkingCommandHandler);
            SubmitAwayTimeTimeCommand = new RelayCommand(SubmitAwayTimeCommandHandler);
            EnableIdleSplitScreenCommand = new RelayCommand(() => IsIdleSplitScreenEnabled = true);
            InMemoryDb.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(IInMemoryDb.TrackerConfigFromServer))
                {
                    LoadBreakReasons();
                    OnPropertyChanged(nameof(AbilityToSelectBreakReasons));
                }
                else if (args.PropertyName == nameof(IInMemoryDb.IdleConstructionIdleLogEntity))
                {
                    OnPropertyChanged(nameof(CanSplitIdleTime));
                }
            };
        }

        public event EventHandler IdleConfirmationCompletedHandler;

        public event EventHandler<IdleLogEventArgs> IdleConfirmationAsWorkingHandler;

        public RelayCommand WorkingCommand { get; }

        public RelayCommand NotWorkingCommand { get; }

        public RelayCommand SubmitAwayTimeTimeCommand { get; }

        public RelayCommand EnableIdleSplitScreenCommand { get; }

        public IInMemoryDb InMemoryDb { get; }

        public bool AbilityToSelectBreakReasons => InMemoryDb.TrackerConfigFromServer?.InteractiveModeSettings?.AbilityToSelectBreakReasons == true;

        /// <summary>
        /// True once the user has said whether the idle time was work: the description (or reason) form shows.
        /// </summary>
        public bool IsWorkDescriptionVisible
        {
            get => _isWorkDescriptionVisible;
            private set
            {
                _isWorkDescriptionVisible = value;
                OnPropertyChanged(nameof(IsWorkDescriptionVisible));
                OnPropertyChanged(nameof(IsBreakSelected));
                OnPropertyChanged(nameof(ShowWorkDescription));
            }
        }

        /// <summary>
        /// True when the user said the idle time was work, false when it was a break.
        /// </summary>
        public bool IsUserClickedYes
        {
            get => _isUserClickedYes;
            private set
            {
                _isUserClickedYes = value;
                OnPropertyChanged(nameof(IsUserClickedYes));
                OnPropertyChanged(nameof(IsBreakSelected));
            }
        }

        public bool IsBreakSelected => IsWorkDescriptionVisible && !IsUserClickedYes && AbilityToSelectBreakReasons;

        public bool ShowWorkDescription => IsWorkDescriptionVisible && CurrentBreakQuestions.Count == 0;

        public bool IsIdleSplitScreenEnabled
        {
            get => _isIdleSplitScreenEnabled;
            set
            {
                _isIdleSplitScreenEnabled = value;
                OnPropertyChanged(nameof(IsIdleSplitScreenEnabled));
            }
        }

        /// <summary>
        /// Splitting one idle period into parts is offered when the idle detection marks the period as splittable: a
        /// completed idle cycle is.
        /// </summary>
        public bool CanSplitIdleTime => InMemoryDb.IdleConstructionIdleLogEntity?.CompletedIdleCycle == true;

        public bool HideSwitchOptions { get; set; }

        /// <summary>
        /// The times the idle span is split at, earliest first: the alert asks about the part up to the first of them.
        /// </summary>
        public List<DateTime> IdleSplitTimesUtc { get; } = new List<DateTime>();

        public string WorkDescription
        {
            get => _workDescription;
            set
            {
                _workDescription = value;
                OnPropertyChanged(nameof(WorkDescription));
            }
        }

        public string CompleteWorkingValidationMessage
        {
            get => _completeWorkingValidationMessage;
            set
            {
                _completeWorkingValidationMessage = value;
                OnPropertyChanged(nameof(CompleteWorkingValidationMessage));
            }
        }

        public ObservableCollection<BreakReasonsModel> WorkingTypeBreakReasonsCollection { get; } = new ObservableCollection<BreakReasonsModel>();

        public BreakReasonsModel SelectedBreakReason
        {
            get => _selectedBreakReason;
            set
            {
                _selectedBreakReason = value;
                OnPropertyChanged(nameof(SelectedBreakReason));
            }
        }

        public bool IsOtherOptionSelected { get; set; }

        public override ObservableCollection<BreakQuestion> CurrentBreakQuestions
        {
            get => _currentBreakQuestions;
            set
            {
                _currentBreakQuestions = value ?? new ObservableCollection<BreakQuestion>();
                foreach (var question in _currentBreakQuestions)
                {
                    question.PropertyChanged += (_, _) => OnPropertyChanged(nameof(CanSubmit));
                }
                OnPropertyChanged(nameof(CurrentBreakQuestions));
                RaiseQuestionProperties();
            }
        }

        public bool CanSubmit => CurrentBreakQuestions.All(x => x.IsDescriptive ? !string.IsNullOrWhiteSpace(x.Answer) : x.SelectedOption != null);

        public void LoadBreakReasons()
        {
            Utilities.TryCatch("Loading the idle break reasons", () =>
            {
                AllBreakReasons = InMemoryDb.TrackerConfigFromServer?.BreakReasons?.ToList() ?? new List<BreakReasonsModel>();
                WorkingTypeBreakReasonsCollection.Clear();
                foreach (var breakReason in AllBreakReasons.Where(x => x.IsWorking == true))
                {
                    WorkingTypeBreakReasonsCollection.Add(breakReason);
                }

                ApplySearchForBreakOptions(null);
            });
        }

        /// <summary>
        /// Splits the idle span at a local time of day the user gives, within the part the alert asks about; the
        /// alert then asks about the part before it.
        /// </summary>
        public void SplitIdleTime(string localTime)
        {
            Utilities.TryCatch("Splitting the idle time", () =>
            {
                var idleStretch = _dayActivitySummaryService.GetTheMostRecentActivity();
                var partStartUtc = idleStretch?.TrackerStatus == TrackerStatusEnum.Idle ? idleStretch.StartApplicationDateTimeEntity.RunningDateTime : (DateTime?)null;
                var splitUtc = partStartUtc != null && DateTime.TryParse(localTime, out var time) ? partStartUtc.Value.ToLocalTime().Date.Add(time.TimeOfDay).ToUniversalTime() : (DateTime?)null;
                if (splitUtc == null || splitUtc <= partStartUtc || splitUtc >= _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime || IdleSplitTimesUtc.Contains(splitUtc.Value))
                {
                    CompleteWorkingValidationMessage = "Please give a time within the idle time.";
                    return;
                }

                IdleSplitTimesUtc.Add(splitUtc.Value);
                IdleSplitTimesUtc.Sort();
                CompleteWorkingValidationMessage = null;
                IsIdleSplitScreenEnabled = false;
                ShowIdlePart(idleStretch);
            });
        }

        private void WorkingCommandHandler()
        {
            Utilities.TryCatch("User says the idle time was work", () =>
            {
                IsUserClickedYes = true;
                IsWorkDescriptionVisible = true;
                CompleteWorkingValidationMessage = null;
                IdleConfirmationAsWorkingHandler?.Invoke(this, new IdleLogEventArgs(InMemoryDb.IdleConstructionIdleLogEntity));
            });
        }

        private void NotWorkingCommandHandler()
        {
            Utilities.TryCatch("User says the idle time was a break", () =>
            {
                IsUserClickedYes = false;
                IsWorkDescriptionVisible = true;
                CompleteWorkingValidationMessage = null;
                if (BreakReasonsCollection.Count == 0)
                {
                    LoadBreakReasons();
                }
            });
        }

        /// <summary>
        /// Work needs a description; a break needs a reason (when the company asks for one) and the reason's
        /// answers. Tracking then resumes with the answer as its reason and the alert closes.
        /// </summary>
        private void SubmitAwayTimeCommandHandler()
        {
            Utilities.TryCatch("Submitting the idle time answer", () =>
            {
                if (IsUserClickedYes && string.IsNullOrWhiteSpace(WorkDescription))
                {
                    CompleteWorkingValidationMessage = "Please describe your activity.";
                    return;
                }

                if (!IsUserClickedYes && AbilityToSelectBreakReasons && SelectedBreakReason == null)
                {
                    CompleteWorkingValidationMessage = "Please select a reason.";
                    return;
                }

                if (!CanSubmit)
                {
                    CompleteWorkingValidationMessage = "Please answer all the questions.";
                    return;
                }

                LocalBreakOptionResponseModel.Clear();
                LocalBreakOptionResponseModel.AddRange(CurrentBreakQuestions);
                var answer = IsUserClickedYes
                    ? $"Idle time marked as working: {WorkDescription}"
                    : $"Idle time marked as break: {SelectedBreakReason?.BreakReason ?? WorkDescription}";
                _loggingManager.Info(answer);
                // The idle stretch takes the answer: work with its description, or a break with its reason and answers.
                var idleStretch = _dayActivitySummaryService.GetTheMostRecentActivity();
                if (idleStretch?.TrackerStatus == TrackerStatusEnum.Idle && idleStretch.EndApplicationDateTimeEntity == null)
                {
                    idleStretch.TrackerStatus = IsUserClickedYes ? TrackerStatusEnum.Working : TrackerStatusEnum.Break;
                    idleStretch.UserComments = WorkDescription;
                    idleStretch.BreakReasonId = IsUserClickedYes ? null : SelectedBreakReason?.Id;
                    idleStretch.BreakReason = IsUserClickedYes ? null : SelectedBreakReason?.BreakReason;
                    idleStretch.BreakQuestionAndAnswerJson = LocalBreakOptionResponseModel.Count > 0 ? JsonConvert.SerializeObject(LocalBreakOptionResponseModel) : null;
                }
                // With the idle span split, the part answered ends at the first split time and the rest is the next
                // part the alert asks about; the last part resumes tracking.
                DayActivitySummaryModel nextPart = null;
                if (IdleSplitTimesUtc.Count > 0 && idleStretch is { EndApplicationDateTimeEntity: null })
                {
                    var splitAt = idleStretch.StartApplicationDateTimeEntity.AddTimeSpan(IdleSplitTimesUtc[0] - idleStretch.StartApplicationDateTimeEntity.RunningDateTime);
                    IdleSplitTimesUtc.RemoveAt(0);
                    idleStretch.EndApplicationDateTimeEntity = splitAt;
                    nextPart = new DayActivitySummaryModel { UserId = idleStretch.UserId, TimeSheetDate = idleStretch.TimeSheetDate, TrackerStatus = TrackerStatusEnum.Idle, StartApplicationDateTimeEntity = splitAt };
                    InMemoryDb.DayActivitySummaryModels = InMemoryDb.DayActivitySummaryModels.Append(nextPart).ToList();
                }
                else
                {
                    _dayActivitySummaryService.ResumeAsync(true, _applicationDateTimeService.GetCurrentUtcDateTime(), answer);
                }
                _dayActivitySummaryService.RefreshViewsAsync();

                IsWorkDescriptionVisible = false;
                IsIdleSplitScreenEnabled = false;
                WorkDescription = null;
                CompleteWorkingValidationMessage = null;
                CurrentBreakQuestions = new ObservableCollection<BreakQuestion>();
                if (nextPart != null)
                {
                    ShowIdlePart(nextPart);
                }
                else
                {
                    InMemoryDb.IdleConstructionIdleLogEntity = null;
                    if (_unityContainer.Resolve<ITrackerInteractiveViewModel>() is TrackerInteractiveViewModel trackerInteractiveViewModel)
                    {
                        trackerInteractiveViewModel.IsIdleFullConfirmationVisible = false;
                    }
                }

                IdleConfirmationCompletedHandler?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// The alert's text names the part of the idle span it asks about.
        /// </summary>
        private void ShowIdlePart(DayActivitySummaryModel idlePart)
        {
            var end = IdleSplitTimesUtc.Count > 0 ? IdleSplitTimesUtc[0].ToLocalTime().ToString("hh:mm tt") : "now";
            InMemoryDb.IdleConstructionIdleLogEntity = new IdleConstructionIdleLogEntityModel
            {
                CompletedIdleCycle = true,
                IdleLogDescription = $"You were idle from {idlePart.StartApplicationDateTimeEntity.RunningDateTime.ToLocalTime():hh:mm tt} to {end}."
            };
        }

        protected override void ClearValidationMessage()
        {
            CompleteWorkingValidationMessage = null;
        }

        protected override void RaiseQuestionProperties()
        {
            base.RaiseQuestionProperties();
            OnPropertyChanged(nameof(CanSubmit));
            OnPropertyChanged(nameof(ShowWorkDescription));
        }
    }
}
