using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The break reasons with their search and the questions of the reason picked, asked one at a time, as the
    /// break options (TrackingRepresentationViewModel) and the idle-time alert (IdleTimeConfirmationViewModel) both
    /// show them.
    /// </summary>
    public abstract class BreakQuestionsViewModelBase : ViewModelBase
    {
        private int _currentQuestionIndex;

        protected BreakQuestionsViewModelBase()
        {
            NextQuestionCommand = new RelayCommand(() => MoveToQuestion(CurrentQuestionIndex + 1));
            PreviousQuestionCommand = new RelayCommand(() => MoveToQuestion(CurrentQuestionIndex - 1));
        }

        public RelayCommand NextQuestionCommand { get; }

        public RelayCommand PreviousQuestionCommand { get; }

        public ObservableCollection<BreakReasonsModel> BreakReasonsCollection { get; } = new ObservableCollection<BreakReasonsModel>();

        /// <summary>
        /// The reason standing for "other": its description is what the user types.
        /// </summary>
        public Guid? OthersBreakReasonId => AllBreakReasons.FirstOrDefault(x => string.Equals(x.BreakReason, "Others", StringComparison.OrdinalIgnoreCase)
                                                                            || string.Equals(x.BreakReason, "Other", StringComparison.OrdinalIgnoreCase))?.Id;

        public List<BreakQuestion> LocalBreakOptionResponseModel { get; } = new List<BreakQuestion>();

        public abstract ObservableCollection<BreakQuestion> CurrentBreakQuestions { get; set; }

        public int CurrentQuestionIndex
        {
            get => _currentQuestionIndex;
            set
            {
                _currentQuestionIndex = value;
                OnPropertyChanged(nameof(CurrentQuestionIndex));
                RaiseQuestionProperties();
            }
        }

        public BreakQuestion CurrentBreakQuestion => CurrentQuestionIndex >= 0 && CurrentQuestionIndex < CurrentBreakQuestions.Count
            ? CurrentBreakQuestions[CurrentQuestionIndex]
            : null;

        public int CurrentQuestionNumber => CurrentQuestionIndex + 1;

        public bool IsFirstQuestion => CurrentQuestionIndex <= 0;

        public bool IsLastQuestion => CurrentQuestionIndex >= CurrentBreakQuestions.Count - 1;

        /// <summary>
        /// The server's break reasons as LoadBreakReasons took them; the search picks from these.
        /// </summary>
        protected List<BreakReasonsModel> AllBreakReasons { get; set; } = new List<BreakReasonsModel>();

        public void ApplySearchForBreakOptions(string searchText)
        {
            Utilities.TryCatch("Searching the break reasons", () =>
            {
                BreakReasonsCollection.Clear();
                foreach (var breakReason in AllBreakReasons.Where(x => string.IsNullOrWhiteSpace(searchText)
                                                                       || (x.BreakReason ?? string.Empty).IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    BreakReasonsCollection.Add(breakReason);
                }
            });
        }

        /// <summary>
        /// Moving to another question clears the message the view shows under the questions.
        /// </summary>
        protected abstract void ClearValidationMessage();

        protected virtual void RaiseQuestionProperties()
        {
            OnPropertyChanged(nameof(CurrentBreakQuestion));
            OnPropertyChanged(nameof(CurrentQuestionNumber));
            OnPropertyChanged(nameof(IsFirstQuestion));
            OnPropertyChanged(nameof(IsLastQuestion));
        }

        private void MoveToQuestion(int index)
        {
            if (index >= 0 && index < CurrentBreakQuestions.Count)
            {
                ClearValidationMessage();
                CurrentQuestionIndex = index;
            }
        }
    }
}
