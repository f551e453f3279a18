using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

/// <summary>
/// The idle-time alert: the user says whether the idle time was work (with a description) or a break (with a
/// reason and its questions).
/// </summary>
public interface IIdleTimeConfirmationViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Raised once the user's answer is submitted; the alert starts again empty.
    /// </summary>
    event EventHandler IdleConfirmationCompletedHandler;

    /// <summary>
    /// Raised when the user says the idle time was work.
    /// </summary>
    event EventHandler<IdleLogEventArgs> IdleConfirmationAsWorkingHandler;

    IInMemoryDb InMemoryDb { get; }

    bool AbilityToSelectBreakReasons { get; }

    bool IsWorkDescriptionVisible { get; }

    bool IsUserClickedYes { get; }

    string WorkDescription { get; set; }

    string CompleteWorkingValidationMessage { get; set; }

    ObservableCollection<BreakReasonsModel> BreakReasonsCollection { get; }

    /// <summary>
    /// The reasons that count as working time.
    /// </summary>
    ObservableCollection<BreakReasonsModel> WorkingTypeBreakReasonsCollection { get; }

    BreakReasonsModel SelectedBreakReason { get; set; }

    bool IsOtherOptionSelected { get; set; }

    Guid? OthersBreakReasonId { get; }

    List<BreakQuestion> LocalBreakOptionResponseModel { get; }

    ObservableCollection<BreakQuestion> CurrentBreakQuestions { get; set; }

    int CurrentQuestionIndex { get; set; }

    RelayCommand WorkingCommand { get; }

    RelayCommand NotWorkingCommand { get; }

    RelayCommand SubmitAwayTimeTimeCommand { get; }

    void LoadBreakReasons();

    void ApplySearchForBreakOptions(string searchText);
}
