using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

/// <summary>
/// The start, pause and resume controls of the tracker.
/// </summary>
public interface ITrackingRepresentationViewModel : INotifyPropertyChanged
{
    event EventHandler SwitchToHomeViewEventHandler;

    /// <summary>
    /// Raised when the server's settings change which tabs and options are offered.
    /// </summary>
    event EventHandler BreakOptionsEnableHandler;

    /// <summary>
    /// Raised when the break form is to start again from the first reason.
    /// </summary>
    event EventHandler BreakOptionsResetHandler;

    IInMemoryDb InMemoryDb { get; }

    bool IsBusy { get; set; }

    bool AbilityToFinish { get; }

    bool AbilityToPause { get; }

    bool AbilityToResume { get; }

    bool AreBreakOptionsVisible { get; set; }

    bool AreResumeOptionsVisible { get; }

    bool EligibleForAutoResume { get; }

    /// <summary>
    /// True while the user is being asked whether to start working after a timed pause.
    /// </summary>
    bool ResumeAfterAPeriodCommandActive { get; }

    bool ResumeAfterAPeriodCommand15MinsActive { get; }

    bool ResumeAfterAPeriodCommand30MinsActive { get; }

    bool TakeBreakCommandActive { get; }

    bool FinishCommandActive { get; }

    bool CanTakeBreak { get; }

    bool HideStatusHeader { get; }

    bool ShowHybridWork { get; }

    string CurrentStatusDisplay { get; }

    string ResumeCountdown { get; }

    string FinishCountdown { get; }

    bool IsAppSummaryEnabled { get; }

    bool IsHomeVisible { get; }

    bool IsSettingsVisible { get; }

    bool IsMyActivityVisible { get; }

    bool IsSummaryVisible { get; }

    bool IsAppSummaryDetailsVisible { get; }

    bool IsEventsVisible { get; }

    bool AreMoreOptionsVisible { get; }

    bool IsReadOnlyViewVisible { get; }

    RelayCommand ResumeCommand { get; }

    RelayCommand StartCommand { get; }

    RelayCommand PauseCommand { get; }

    /// <summary>
    /// Pauses for the minutes given as the parameter (15 or 30, as a number or a string).
    /// </summary>
    RelayCommand ResumeAfterAPeriodCommand { get; }

    RelayCommand TakeBreakCommand { get; }

    RelayCommand FinishCommand { get; }

    RelayCommand BreakReasonSelectionCommand { get; }

    /// <summary>
    /// The break reasons the user can pick from.
    /// </summary>
    ObservableCollection<BreakReasonsModel> BreakReasonsCollection { get; }

    BreakReasonsModel SelectedBreakReason { get; set; }

    string BreakOptionValidationMessage { get; set; }

    string UserTypedReason { get; set; }

    bool IsOtherOptionSelected { get; set; }

    Guid? OthersBreakReasonId { get; }

    /// <summary>
    /// The answered questions of the picked reason, sent with the break.
    /// </summary>
    List<BreakQuestion> LocalBreakOptionResponseModel { get; }

    ObservableCollection<BreakQuestion> CurrentBreakQuestions { get; set; }

    int CurrentQuestionIndex { get; set; }

    /// <summary>
    /// Clears the resume period the user had picked.
    /// </summary>
    void ResetResumeChipSelection();

    void LoadBreakReasons();

    void ApplySearchForBreakOptions(string searchText);

    void RefreshView();

    void LoadTimerDetails();

    void LoadSummaryDetails();

    void LoadAppSummaryDetails();

    void LoadEventsDetails();

    void LoadSettings();

    void LoadActivityDetails();

    void LoadMoreOptions();
}
