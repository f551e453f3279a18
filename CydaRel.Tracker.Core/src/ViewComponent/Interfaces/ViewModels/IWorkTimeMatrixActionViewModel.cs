using System;
using System.Collections.ObjectModel;
using CydaRel.Tracker.Core.ActivityComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

/// <summary>
/// Asks the user, one at a time, for the reason of each work-time rule breach.
/// </summary>
public interface IWorkTimeMatrixActionViewModel
{
    event EventHandler BreakOptionsResetHandler;

    WorkMatrixViolationReasons SelectedBreakReason { get; set; }

    string Comment { get; set; }

    string ValidationMessage { get; set; }

    ObservableCollection<WorkMatrixViolationReasons> BreakReasonsCollection { get; set; }

    void LoadBreakReasons();

    void RefreshCombobox();
}
