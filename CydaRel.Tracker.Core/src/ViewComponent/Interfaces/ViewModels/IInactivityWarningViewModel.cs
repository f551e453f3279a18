/*
 * Contract for a warning view model that raises property-change notifications; Show takes a power
 * action and a countdown in seconds, UpdateSecondsRemaining feeds new counts, and Hide ends the
 * warning.
 */
using System.ComponentModel;
using CydaRel.Tracker.Core.Common.Enums;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

public interface IInactivityWarningViewModel : INotifyPropertyChanged
{
    #region Read-Only Properties

    bool IsWarningVisible { get; }

    string ActionDisplayText { get; }

    string CountdownDisplayText { get; }

    string WarningMessage { get; }

    #endregion

    #region Methods

    /// <summary>
    /// customMessage defaults to null when a caller leaves it out.
    /// </summary>
    void Show(InactivityPowerActionEnum action, int countdownSeconds, string customMessage = null);

    void UpdateSecondsRemaining(int secondsRemaining);

    void Hide();

    #endregion
}
