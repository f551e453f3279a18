/*
 * Shows the current user's unanswered work-time-matrix questions one at a time, collects a comment
 * and an optional reason, and records each answer. Changes to the in-memory database drive it: new
 * questions run SetWorkTimeMatrixActionForView, which merges them into _workTimeMatrixAppModels
 * and points index at the first unanswered entry, and new reasons run LoadBreakReasons.
 * NextQuestionCommand runs DisplayNextQuestion, which validates the input, marks the matching
 * in-memory record answered, saves it in the background and advances index. The question list,
 * index and _minresponseLength are shared across these methods. The submit button is visible only
 * while the last entry is on screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Enums;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class WorkTimeMatrixActionViewModel : ViewModelBase, IWorkTimeMatrixActionViewModel
    {
        #region Members

        private readonly IInMemoryDb _inMemoryDb;
        private readonly IServerService _serverService;
        private readonly ILoggingManager _loggingManager;
        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel; 
        /// <summary>
        /// Position of the question on screen within _workTimeMatrixAppModels.
        /// SetWorkTimeMatrixActionForView sets it and DisplayNextQuestion increments it. A value
        /// out of range makes WorkTimeMatrixOnScreen return a blank model.
        /// </summary>
        public int index;
        private bool _submitButtonVisible;
        private readonly IConfigManager _configManager;
        private string _comment;
        private string _validationMessage;
        /// <summary>
        /// Minimum response length of the current question; AtleastChartext shows a hint only while
        /// this is above zero.
        /// </summary>
        private int _minresponseLength;
        /// <summary>
        /// Accumulates questions across refreshes. Entries are removed only when their UserId
        /// differs from the current user's.
        /// </summary>
        private List<WorkTimeMatrixAppModel> _workTimeMatrixAppModels = new List<WorkTimeMatrixAppModel>();
        #endregion

        #region Constructor

        public WorkTimeMatrixActionViewModel(
            IInMemoryDb inMemoryDb,
            ILocalDatabaseService localDatabaseService,
            IServerService serverService,
            ILoggingManager loggingManager,
            IApplicationDateTimeService applicationDateTimeService,
            ITrackerInteractiveViewModel trackerInteractiveViewModel,
            IConfigManager configManager)
        {
            _inMemoryDb = inMemoryDb;
            _localDatabaseService = localDatabaseService;
            _serverService = serverService;
            _loggingManager = loggingManager;

            _applicationDateTimeService = applicationDateTimeService;

            NextQuestionCommand = new RelayCommand(DisplayNextQuestion);
            SubmitButtonVisible = false;
            _configManager = configManager;
            // LoadBreakReasons replaces this collection outright and adds the placeholder back
            // only on Mac or Linux.
            BreakReasonsCollection.Add(new WorkMatrixViolationReasons { Reason = "Select Reason", Description = null }); // Blank row
            // Rebuilds the reason list whenever the in-memory reasons are replaced, so the combo
            // box follows server updates, and takes new questions into the form.
            _inMemoryDb.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(IInMemoryDb.WorkMatrixViolationReasons))
                {
                    LoadBreakReasons();
                }
                else if (args.PropertyName == nameof(IInMemoryDb.WorkTimeMatrixResponseModel))
                {
                    SetWorkTimeMatrixActionForView();
                }
            }; _trackerInteractiveViewModel = trackerInteractiveViewModel;
        }

        #endregion

        #region Accessors

        public RelayCommand NextQuestionCommand { get; }

        public WorkMatrixViolationReasons SelectedBreakReason { get; set; }
        public event EventHandler BreakOptionsResetHandler;

        /// <summary>
        /// The setter has no equality check and always raises PropertyChanged; callers raise it
        /// again explicitly after setting it.
        /// </summary>
        public bool SubmitButtonVisible
        {
            get { return _submitButtonVisible; }
            set
            {
                _submitButtonVisible = value;
                OnPropertyChanged(nameof(SubmitButtonVisible));
            }
        }
        public List<WorkTimeMatrixAppModel> WorkTimeMatrixAppModels
        {
            get
            {
                return _workTimeMatrixAppModels;
            }
            set
            {
                _workTimeMatrixAppModels = value;
                OnPropertyChanged(nameof(WorkTimeMatrixAppModels));
            }
        }

        /// <summary>
        /// Returns an empty model rather than null when index is out of range, for example once the
        /// last question is answered and index equals Count. This lets the category filters and
        /// bindings keep reading its properties.
        /// </summary>
        public WorkTimeMatrixAppModel WorkTimeMatrixOnScreen
        {
            get
            {
                if (_workTimeMatrixAppModels != null && _workTimeMatrixAppModels.Count > 0 && index >= 0 && index < _workTimeMatrixAppModels.Count)
                {
                    return _workTimeMatrixAppModels[index];
                }
                else
                {
                    return new WorkTimeMatrixAppModel();
                }
            }
        }
        /// <summary>
        /// LoadBreakReasons swaps in a new instance, so views learn of new reasons from
        /// RefreshCombobox's PropertyChanged rather than from collection-change events on an old
        /// instance.
        /// </summary>
        public ObservableCollection<WorkMatrixViolationReasons> BreakReasonsCollection { get; set; } = new ObservableCollection<WorkMatrixViolationReasons>();
        /// <summary>
        /// Any edit clears ValidationMessage, so the previous error disappears as soon as the user
        /// types.
        /// </summary>
        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
                ValidationMessage = string.Empty;
                OnPropertyChanged(nameof(Comment));
                OnPropertyChanged(nameof(ValidationMessage));
            }
        }
        public string ValidationMessage
        {
            get
            {
                return _validationMessage;
            }
            set
            {
                _validationMessage = value;
                OnPropertyChanged(nameof(ValidationMessage));
            }
        }

        /// <summary>
        /// Counts the questions after the current one. With 4 questions: index 1 gives 4 - 1 - 1 =
        /// 2, so "+2 more"; index 2 gives "+1 more"; index 3 gives an empty string.
        /// </summary>
        public string Index
        {
            get
            {
                try
                {
                    if (WorkTimeMatrixAppModels == null || WorkTimeMatrixAppModels.Count() < 1)
                    {
                        return string.Empty;
                    }
                    var moreCalc = (WorkTimeMatrixAppModels.Count - index) - 1;
                    if (moreCalc == 0)
                    {
                        return string.Empty;
                    }
                    if (moreCalc == 1)
                    {
                        return "+1 more";
                    }
                    return string.Format("+{0} more", moreCalc);
                }
                catch (Exception ex)
                {
                    _loggingManager.Error("Index get property", ex);
                    return "";
                }
            }
        }
        /// <summary>
        /// For example, a minimum of 20 gives "Enter at least 20 characters."; zero gives no hint.
        /// </summary>
        public string AtleastChartext
        {
            get
            {
                return _minresponseLength > 0 ? string.Format("Enter at least {0} characters.", _minresponseLength) : string.Empty;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Runs only for a non-empty user id and a non-empty response list. Otherwise, and on any
        /// exception in the inner catch, it logs and sets CanAskForViolationResponse to false.
        /// </summary>
        public void SetWorkTimeMatrixActionForView()
        {
            Utilities.TryCatch("Setting WorkTimeMatrixAction", () =>
            {
                try
                {
                    if (_inMemoryDb.TrackerConfigFromServer?.UserContext?.UserId.HasValue == true && _inMemoryDb.TrackerConfigFromServer.UserContext.UserId.Value != Guid.Empty &&
                      _inMemoryDb.WorkTimeMatrixResponseModel != null && _inMemoryDb.WorkTimeMatrixResponseModel.Count > 0)
                    {
                        // Dropping other users' entries first means a user switch leaves only the
                        // current user's questions before new ones are merged.
                        _workTimeMatrixAppModels.RemoveAll(q => q.UserId != _inMemoryDb.TrackerConfigFromServer.UserContext.UserId);

                        // Keeps the current user's unanswered records that are not already listed,
                        // matching on the pair (RuleId, TimeSheetDate). Every kept entry is
                        // unanswered, so the stable OrderBy leaves their source order unchanged.
                        var newQuestions = _inMemoryDb.WorkTimeMatrixResponseModel
                            .Where(q => q.UserId == _inMemoryDb.TrackerConfigFromServer.UserContext.UserId && q.UserId != Guid.Empty && !q.Answered)
                            .ToList()
                            .Where(newQuestion => !_workTimeMatrixAppModels.Any(existingQuestion =>
                                existingQuestion.RuleId == newQuestion.RuleId &&
                                existingQuestion.TimeSheetDate == newQuestion.TimeSheetDate))
                            .OrderBy(q => !q.Answered)
                            .ToList();
                        // An empty list before merging means a fresh batch, so the comment and
                        // minimum length are reset to give a blank form.
                        if (!_workTimeMatrixAppModels.Any())
                        {
                            Comment = null;
                            _minresponseLength = 0;
                        }
                        _workTimeMatrixAppModels.AddRange(newQuestions);
                        // The tracker event is added only when something new was merged, so
                        // repeated notifications with the same questions add no further events.
                        if (newQuestions.Any())
                        {
                            _inMemoryDb.AddTrackerEvent("Work Time Matrix Alert");
                        }

                        // Points at the first entry not yet marked answered. For example, with
                        // three entries where the first is answered, index becomes 1.
                        index = _workTimeMatrixAppModels.FindIndex(q => !q.Answered);

                        _minresponseLength = _workTimeMatrixAppModels[index].MinResponseLength;

                        // For example, with 3 entries and index 2, the current question is the
                        // last one, so the button shows.
                        SubmitButtonVisible = index + 1 == _workTimeMatrixAppModels.Count;

                        OnPropertyChanged(nameof(WorkTimeMatrixOnScreen));
                        OnPropertyChanged(nameof(WorkTimeMatrixAppModels));
                        // Reasons are reloaded after index is set, because LoadBreakReasons
                        // filters by the category of WorkTimeMatrixOnScreen.
                        LoadBreakReasons();
                        OnPropertyChanged(nameof(Index));
                        OnPropertyChanged(nameof(SubmitButtonVisible));
                        OnPropertyChanged(nameof(AtleastChartext));
                        // Lets the view clear any reason selection it holds for the previous
                        // question.
                        BreakOptionsResetHandler?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        _loggingManager.Info("Skipping SetWorkTimeMatrixActionForView: Missing behavioural data or UserContext is not valid.");
                        _inMemoryDb.CanAskForViolationResponse = false;
                    }
                }
                catch (Exception ex)
                {
                    _loggingManager.Error("Error while setting the behavioural alerts for the view" + ex);
                    _inMemoryDb.CanAskForViolationResponse = false;
                }
            });
        }
        /// <summary>
        /// Checks run in order. First, a blank comment, or a missing reason while any reason
        /// matches the current category or has no category, gives "Please provide a response". Next
        /// comes the 500-character limit on the untrimmed text, then the minimum length on the
        /// trimmed text. For example, with a minimum of 10, "  abc     " is 10 characters long but
        /// only 3 after trimming, so it is rejected.
        /// </summary>
        public void DisplayNextQuestion()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(Comment) || (_inMemoryDb.WorkMatrixViolationReasons != null && _inMemoryDb.WorkMatrixViolationReasons.Where(x => x.RuleCategoryEnum == WorkTimeMatrixOnScreen.RuleCategoryEnum || x.RuleCategoryEnum == null).ToList().Count > 0 &&
                                (SelectedBreakReason?.Id == null || SelectedBreakReason?.Id == Guid.Empty)))
                {
                    ValidationMessage = "Please provide a response";
                }
                else if (Comment.Length > 500)
                {
                    ValidationMessage = "Your reponse must be under 500 characters.";
                }
                else if (WorkTimeMatrixOnScreen.MinResponseLength > 0 && Comment.Trim().Length < WorkTimeMatrixOnScreen.MinResponseLength)
                {
                    ValidationMessage = $"Your response must be at least {WorkTimeMatrixOnScreen.MinResponseLength} characters.";
                }

                else
                {
                    ValidationMessage = string.Empty;

                    // Finds the in-memory record for the question on screen by rule, timesheet
                    // date and current user. It then stores the comment and reason id, marks it
                    // answered and clears IsPublished.
                    var questionToUpdate = _inMemoryDb.WorkTimeMatrixResponseModel
                                    .FirstOrDefault(q => q.RuleId == WorkTimeMatrixOnScreen.RuleId &&
                                        q.TimeSheetDate == WorkTimeMatrixOnScreen.TimeSheetDate &&
                                        q.UserId == _inMemoryDb.TrackerConfigFromServer.UserContext.UserId);
                    if (questionToUpdate != null)
                    {
                        questionToUpdate.ViolationReason = Comment;
                        questionToUpdate.Answered = true;
                        questionToUpdate.IsPublished = false;
                        questionToUpdate.ReasonOptionId = SelectedBreakReason?.Id;
                        // The local database write runs on the thread pool and its task is
                        // discarded, so the view advances without waiting for it.
                        _ = Task.Run(async () =>
                        {
                            var dbWorkTimeMatrixResponseModel = new WorkTimeMatrixDbEntity(questionToUpdate);
                            await _localDatabaseService.InsertOrReplaceAsync(dbWorkTimeMatrixResponseModel).ConfigureAwait(false);
                        });

                    }

                    Comment = null;
                    // The minimum length is updated only while index still points at an entry;
                    // after the last question it keeps its old value.
                    index++;
                    if (_workTimeMatrixAppModels != null && index < _workTimeMatrixAppModels.Count)
                    {
                        _minresponseLength = _workTimeMatrixAppModels[index].MinResponseLength;
                    }
                    // SubmitButtonVisible still holds its value from before the advance, so this
                    // branch runs only when the question just answered was the last one.
                    if (SubmitButtonVisible)
                    {
                        _loggingManager.Info($"stored the Reposne in the Local db and updated in inmemory and user submitted the work matrix reasons");
                        _trackerInteractiveViewModel.RefreshVisibilities();
                    }
                    // Recomputed for the new index. For example, with 3 entries, answering index 1
                    // moves to index 2, so the button shows.
                    SubmitButtonVisible = index + 1 == _workTimeMatrixAppModels.Count;
                    // SelectedBreakReason is an auto-property with no notification; the reset
                    // event below is what clears the selection in the view.
                    SelectedBreakReason = null;
                    OnPropertyChanged(nameof(Index));
                    OnPropertyChanged(nameof(SubmitButtonVisible));
                    OnPropertyChanged(nameof(AtleastChartext));
                    OnPropertyChanged(nameof(WorkTimeMatrixOnScreen));
                    LoadBreakReasons();
                    BreakOptionsResetHandler?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error("Error in DisplayNextQuestion", ex);
            }
        }


        /// <summary>
        /// Rebuilds the reasons for the current question's category, plus reasons with no category.
        /// On Mac and Linux it puts a placeholder first; on other platforms there is no
        /// placeholder.
        /// </summary>
        public void LoadBreakReasons()
        {
            try
            {
                BreakReasonsCollection = new ObservableCollection<WorkMatrixViolationReasons>();

                if (_configManager.RunningPlatformEnum == PlatformEnum.Mac || _configManager.RunningPlatformEnum == PlatformEnum.Linux)
                {
                    BreakReasonsCollection.Add(new WorkMatrixViolationReasons { Reason = "Select Reason", Description = null }); // Blank row
                }
                if (_inMemoryDb.WorkMatrixViolationReasons != null && _inMemoryDb.WorkMatrixViolationReasons.Count > 0)
                {
                    var unfilteredWorkMatrixViolationReasons = _inMemoryDb.WorkMatrixViolationReasons.Where(x => x.RuleCategoryEnum == WorkTimeMatrixOnScreen.RuleCategoryEnum || x.RuleCategoryEnum == null).ToList();


                    if (unfilteredWorkMatrixViolationReasons != null && unfilteredWorkMatrixViolationReasons.Count > 0)
                    {
                        foreach (var item in unfilteredWorkMatrixViolationReasons)
                        {
                            BreakReasonsCollection.Add(item);
                        }
                    }
                }
                if (_configManager.RunningPlatformEnum == PlatformEnum.Mac || _configManager.RunningPlatformEnum == PlatformEnum.Linux)
                {
                    // A count of one means only the placeholder is present and no reason matched,
                    // so "Others" is offered as the sole choice.
                    if (BreakReasonsCollection.Count == 1)
                    {
                        BreakReasonsCollection.Add(new WorkMatrixViolationReasons { Reason = "Others", Description = null });
                    }
                }

                // The collection instance has been replaced, so the property change must be raised
                // for bindings to pick up the new list.
                RefreshCombobox();
            }
            catch (Exception ex)
            {
                _loggingManager.Error("Error in LoadBreakReasons at Workmatrixviewmodel", ex);
            }
        }
        public void RefreshCombobox()
        {
            OnPropertyChanged(nameof(BreakReasonsCollection));
        }
        #endregion
    }
}
