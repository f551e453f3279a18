using System.Collections.ObjectModel;
using System.ComponentModel;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

/// <summary>
/// The start, pause and resume controls of the tracker.
/// </summary>
public interface ITrackingRepresentationViewModel : INotifyPropertyChanged
{
    bool AbilityToFinish { get; }

    bool AreBreakOptionsVisible { get; set; }

    bool EligibleForAutoResume { get; }

    /// <summary>
    /// True while the user is being asked whether to start working after a timed pause.
    /// </summary>
    bool ResumeAfterAPeriodCommandActive { get; }

    RelayCommand ResumeCommand { get; }

    RelayCommand StartCommand { get; }

    /// <summary>
    /// The break reasons the user can pick from.
    /// </summary>
    ObservableCollection<BreakReasonsModel> BreakReasonsCollection { get; }

    /// <summary>
    /// Clears the resume period the user had picked.
    /// </summary>
    void ResetResumeChipSelection();
}
