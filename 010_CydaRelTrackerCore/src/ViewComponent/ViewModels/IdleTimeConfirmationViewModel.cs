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
        private BreakReasonsModel _selecetdBreakReason;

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
            private set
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

        public BreakReasonsModel SelecetdBreakReason
        {
            get => _selecetdBreakReason;
            set
            {
                _selecetdBreakReason = value;
                OnPropertyChanged(nameof(SelecetdBreakReason));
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

                if (!IsUserClickedYes && AbilityToSelectBreakReasons && SelecetdBreakReason == null)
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
                    : $"Idle time marked as break: {SelecetdBreakReason?.BreakReason ?? WorkDescription}";
                _loggingManager.Info(answer);
                // The idle stretch takes the answer: work with its description, or a break with its reason and answers.
                var idleStretch = _dayActivitySummaryService.GetTheMostRecentActivity();
                if (idleStretch?.TrackerStatus == TrackerStatusEnum.Idle && idleStretch.EndApplicationDateTimeEntity == null)
                {
                    idleStretch.TrackerStatus = IsUserClickedYes ? TrackerStatusEnum.Working : TrackerStatusEnum.Break;
                    idleStretch.UserComments = WorkDescription;
                    idleStretch.BreakReasonId = IsUserClickedYes ? null : SelecetdBreakReason?.Id;
                    idleStretch.BreakReason = IsUserClickedYes ? null : SelecetdBreakReason?.BreakReason;
                    idleStretch.BreakQuestionAndAnswerJson = LocalBreakOptionResponseModel.Count > 0 ? JsonConvert.SerializeObject(LocalBreakOptionResponseModel) : null;
                }
                _dayActivitySummaryService.ResumeAsync(true, _applicationDateTimeService.GetCurrentUtcDateTime(), answer);
                _dayActivitySummaryService.RefreshViewsAsync();

                IsWorkDescriptionVisible = false;
                IsIdleSplitScreenEnabled = false;
                WorkDescription = null;
                CompleteWorkingValidationMessage = null;
                CurrentBreakQuestions = new ObservableCollection<BreakQuestion>();
                InMemoryDb.IdleConstructionIdleLogEntity = null;
                if (_unityContainer.Resolve<ITrackerInteractiveViewModel>() is TrackerInteractiveViewModel trackerInteractiveViewModel)
                {
                    trackerInteractiveViewModel.IsIdleFullConfirmationVisible = false;
                }

                IdleConfirmationCompletedHandler?.Invoke(this, EventArgs.Empty);
            });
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
