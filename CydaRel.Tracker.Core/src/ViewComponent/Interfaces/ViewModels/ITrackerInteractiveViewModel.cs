using System;
using System.ComponentModel;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

/// <summary>
/// State of the tracker's main window: which popups and idle panels are showing.
/// </summary>
public interface ITrackerInteractiveViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Raised when the window switches back to the tracker's home view.
    /// </summary>
    event EventHandler SwitchViewHandler;

    IInMemoryDb InMemoryDb { get; }

    IInternetViewModel InternetAlert { get; }

    bool IsAppStorePopupVisible { get; set; }

    bool IsPlayStorePopupVisible { get; set; }

    bool IsHalfIdleTimeVisible { get; }

    bool IsIdleFullConfirmationVisible { get; }

    bool IsWindowShouldBeDisplayedOnTop { get; }

    bool IsAnyViewVisible { get; }

    bool IsPauseOrResumeViewVisible { get; }

    bool IsPunchCardViewVisible { get; }

    bool IsReadOnlyViewVisible { get; }

    bool IsSplashScreenVisible { get; }

    bool IsLoginViewVisible { get; }

    bool IsForgotPasswordVisible { get; set; }

    bool IsBlockAutoUserCreationVisible { get; set; }

    bool IsTrackerOptionsVisible { get; }

    bool IsSyncVisible { get; }

    bool IsExitVisible { get; }

    bool IsSubscriptionEnded { get; }

    bool IsWorkTimeMatrixVisible { get; }

    bool AbilityToViewMyDashBoard { get; }

    bool AbilityToViewEditTime { get; }

    bool IsSyncMessagePopupOpened { get; set; }

    bool IsNotStartedAlertMessagePopUpOpened { get; set; }

    RelayCommand LogoutCommand { get; }

    RelayCommand ExitCommand { get; }

    /// <summary>
    /// Re-evaluates which panel the window shows.
    /// </summary>
    void RefreshVisibilities();

    void LogoutCommandHandler();

    string SetDashboardUrl();

    string SetEditTimeUrl();

    void SwitchToOtherRepresentation();

    void TryToTroubleShootSyncProblem();

    void TryToTroubleShootNotWorkStartingProblem();
}
