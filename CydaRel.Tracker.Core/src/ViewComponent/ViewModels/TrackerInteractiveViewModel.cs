using System;
using System.ComponentModel;
using System.Linq;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The main window's state. Which panel shows follows the in-memory database: no signed-in user shows the
    /// sign-in (or the password reset), a user without the server's configuration yet shows the splash, an ended
    /// subscription shows the subscription check, open work-time-matrix questions show their form, and otherwise the
    /// tracker's home with its tabs.
    /// </summary>
    public class TrackerInteractiveViewModel : ViewModelBase, ITrackerInteractiveViewModel
    {
        private readonly ILoggingManager _loggingManager;
        private readonly IServerService _serverService;
        private readonly IDayActivitySummaryService _dayActivitySummaryService;
        private readonly ISilentModeHelper _silentModeHelper;
        private bool _isAppStorePopupVisible;
        private bool _isPlayStorePopupVisible;
        private bool _isHalfIdleTimeVisible;
        private bool _isIdleFullConfirmationVisible;
        private bool _isWindowShouldBeDisplayedOnTop;
        private bool _isPauseOrResumeViewVisible;
        private bool _isSplashScreenVisible;
        private bool _isLoginViewVisible;
        private bool _isForgotPasswordVisible;
        private bool _isBlockAutoUserCreationVisible;
        private bool _isSubscriptionEnded;
        private bool _isWorkTimeMatrixVisible;
        private bool _isExitVisible;
        private bool _isSyncMessagePopupOpened;
        private bool _isNotStartedAlertMessagePopUpOpened;
        private bool _isFixingSyncProblem;
        private bool _isFixingTrackingProblem;

        public TrackerInteractiveViewModel(IInMemoryDb inMemoryDb, ILoggingManager loggingManager, IInternetViewModel internetViewModel,
            IServerService serverService, IDayActivitySummaryService dayActivitySummaryService, IForgotPasswordViewModel forgotPasswordViewModel,
            IPlayStoreViewModel playStoreViewModel, ISilentModeHelper silentModeHelper)
        {
            _silentModeHelper = silentModeHelper;
            InMemoryDb = inMemoryDb;
            InternetAlert = internetViewModel;
            _loggingManager = loggingManager;
            _serverService = serverService;
            _dayActivitySummaryService = dayActivitySummaryService;
            LogoutCommand = new RelayCommand(LogoutCommandHandler);
            ExitCommand = new RelayCommand(ExitCommandHandler);
            // Sign-in, sign-out, a new configuration and new work-time-matrix questions change the panel shown.
            InMemoryDb.PropertyChanged += OnInMemoryDbPropertyChanged;
            // The password reset returns to the sign-in when the user asks for it or the reset went through.
            forgotPasswordViewModel.UserRequestedToSignin += (_, _) => IsForgotPasswordVisible = false;
            forgotPasswordViewModel.SuccessfulPasswordResetHandler += (_, _) => IsForgotPasswordVisible = false;
            playStoreViewModel.ClosePlayStoreControlHandler += (_, _) =>
            {
                IsPlayStorePopupVisible = false;
                IsAppStorePopupVisible = false;
            };
            RefreshVisibilities();
        }

        public event EventHandler SwitchViewHandler;

        public IInMemoryDb InMemoryDb { get; }

        public IInternetViewModel InternetAlert { get; }

        public RelayCommand LogoutCommand { get; }

        public RelayCommand ExitCommand { get; }

        public string Title => "CydaRel";

        public bool IsAppStorePopupVisible
        {
            get => _isAppStorePopupVisible;
            set => SetValue(ref _isAppStorePopupVisible, value, nameof(IsAppStorePopupVisible));
        }

        public bool IsPlayStorePopupVisible
        {
            get => _isPlayStorePopupVisible;
            set => SetValue(ref _isPlayStorePopupVisible, value, nameof(IsPlayStorePopupVisible));
        }

        /// <summary>
        /// Set by the idle detection while the half-idle countdown runs.
        /// </summary>
        public bool IsHalfIdleTimeVisible
        {
            get => _isHalfIdleTimeVisible;
            set
            {
                SetValue(ref _isHalfIdleTimeVisible, value, nameof(IsHalfIdleTimeVisible));
                RefreshVisibilities();
            }
        }

        /// <summary>
        /// Set by the idle detection while the idle-time alert waits for the user's answer.
        /// </summary>
        public bool IsIdleFullConfirmationVisible
        {
            get => _isIdleFullConfirmationVisible;
            set
            {
                SetValue(ref _isIdleFullConfirmationVisible, value, nameof(IsIdleFullConfirmationVisible));
                RefreshVisibilities();
            }
        }

        public bool IsWindowShouldBeDisplayedOnTop
        {
            get => _isWindowShouldBeDisplayedOnTop;
            private set => SetValue(ref _isWindowShouldBeDisplayedOnTop, value, nameof(IsWindowShouldBeDisplayedOnTop));
        }

        public bool IsAnyViewVisible => true;

        /// <summary>
        /// True while the tracker runs in silent mode: its views stay hidden.
        /// </summary>
        public bool IsHidden => _silentModeHelper.IsTheApplicationRunningInSilentMode(false);

        public bool IsPauseOrResumeViewVisible
        {
            get => _isPauseOrResumeViewVisible;
            private set => SetValue(ref _isPauseOrResumeViewVisible, value, nameof(IsPauseOrResumeViewVisible));
        }

        public bool IsPunchCardViewVisible => false;

        public bool IsReadOnlyViewVisible => false;

        public bool IsSplashScreenVisible
        {
            get => _isSplashScreenVisible;
            private set => SetValue(ref _isSplashScreenVisible, value, nameof(IsSplashScreenVisible));
        }

        public bool IsLoginViewVisible
        {
            get => _isLoginViewVisible;
            private set => SetValue(ref _isLoginViewVisible, value, nameof(IsLoginViewVisible));
        }

        /// <summary>
        /// Set by the sign-in form's "forgot password" link and cleared when the reset form returns to the sign-in.
        /// </summary>
        public bool IsForgotPasswordVisible
        {
            get => _isForgotPasswordVisible;
            set
            {
                SetValue(ref _isForgotPasswordVisible, value, nameof(IsForgotPasswordVisible));
                RefreshVisibilities();
            }
        }

        public bool IsBlockAutoUserCreationVisible
        {
            get => _isBlockAutoUserCreationVisible;
            set
            {
                SetValue(ref _isBlockAutoUserCreationVisible, value, nameof(IsBlockAutoUserCreationVisible));
                RefreshVisibilities();
            }
        }

        public bool IsTrackerOptionsVisible => IsPauseOrResumeViewVisible;

        public bool IsSyncVisible => IsPauseOrResumeViewVisible;

        public bool IsSubscriptionEnded
        {
            get => _isSubscriptionEnded;
            private set => SetValue(ref _isSubscriptionEnded, value, nameof(IsSubscriptionEnded));
        }

        public bool IsWorkTimeMatrixVisible
        {
            get => _isWorkTimeMatrixVisible;
            private set => SetValue(ref _isWorkTimeMatrixVisible, value, nameof(IsWorkTimeMatrixVisible));
        }

        public bool IsExitVisible
        {
            get => _isExitVisible;
            private set => SetValue(ref _isExitVisible, value, nameof(IsExitVisible));
        }

        public bool AbilityToViewMyDashBoard => !string.IsNullOrWhiteSpace(InMemoryDb.UserContextAppEntity?.SiteUrl) && IsExitVisible;

        public bool AbilityToViewEditTime => AbilityToViewMyDashBoard;

        public bool IsSyncMessagePopupOpened
        {
            get => _isSyncMessagePopupOpened;
            set => SetValue(ref _isSyncMessagePopupOpened, value, nameof(IsSyncMessagePopupOpened));
        }

        public bool IsNotStartedAlertMessagePopUpOpened
        {
            get => _isNotStartedAlertMessagePopUpOpened;
            set => SetValue(ref _isNotStartedAlertMessagePopUpOpened, value, nameof(IsNotStartedAlertMessagePopUpOpened));
        }

        /// <summary>
        /// True while the troubleshooting of a sync problem runs.
        /// </summary>
        public bool IsFixingSyncProblem
        {
            get => _isFixingSyncProblem;
            private set => SetValue(ref _isFixingSyncProblem, value, nameof(IsFixingSyncProblem));
        }

        /// <summary>
        /// True while the troubleshooting of a tracking that does not start runs.
        /// </summary>
        public bool IsFixingTrackingProblem
        {
            get => _isFixingTrackingProblem;
            private set => SetValue(ref _isFixingTrackingProblem, value, nameof(IsFixingTrackingProblem));
        }

        public bool IsTroubleshootMessageVisible => IsSyncMessagePopupOpened || IsNotStartedAlertMessagePopUpOpened;

        public bool IsSyncProblemVisible => IsSyncMessagePopupOpened;

        public bool IsTrackingProblemVisible => IsNotStartedAlertMessagePopUpOpened;

        public bool IsSyncAlertVisible => IsSyncProblemVisible || IsTrackingProblemVisible;

        public string AppVersion => typeof(TrackerInteractiveViewModel).Assembly.GetName().Version?.ToString();

        public void RefreshVisibilities()
        {
            Utilities.TryCatch("Refreshing the tracker's visibilities", () =>
            {
                var signedIn = InMemoryDb.UserContextAppEntity != null && !InMemoryDb.IsUserLogout;
                var configuration = InMemoryDb.TrackerConfigFromServer;
                if (signedIn)
                {
                    // "Refresh If Activated" went through: the blocked-account screen gives way.
                    SetValue(ref _isBlockAutoUserCreationVisible, false, nameof(IsBlockAutoUserCreationVisible));
                }

                IsExitVisible = signedIn;
                IsLoginViewVisible = !signedIn && !IsForgotPasswordVisible && !IsBlockAutoUserCreationVisible;
                IsSplashScreenVisible = signedIn && configuration == null;
                IsSubscriptionEnded = signedIn && configuration?.TrackerSettings?.IsSubscriptionEnded == true;
                IsWorkTimeMatrixVisible = signedIn && configuration != null && !IsSubscriptionEnded && InMemoryDb.CanAskForViolationResponse
                                          && InMemoryDb.WorkTimeMatrixResponseModel?.Any(x => !x.Answered) == true;
                IsPauseOrResumeViewVisible = signedIn && configuration != null && !IsSubscriptionEnded && !IsWorkTimeMatrixVisible
                                             && !IsHalfIdleTimeVisible && !IsIdleFullConfirmationVisible;
                // An open idle alert or rule-breach form must be answered: the window stays in front until then.
                IsWindowShouldBeDisplayedOnTop = IsIdleFullConfirmationVisible || IsHalfIdleTimeVisible || IsWorkTimeMatrixVisible;

                OnPropertyChanged(nameof(IsTrackerOptionsVisible));
                OnPropertyChanged(nameof(IsSyncVisible));
                OnPropertyChanged(nameof(AbilityToViewMyDashBoard));
                OnPropertyChanged(nameof(AbilityToViewEditTime));
                OnPropertyChanged(nameof(IsTroubleshootMessageVisible));
                OnPropertyChanged(nameof(IsSyncProblemVisible));
                OnPropertyChanged(nameof(IsTrackingProblemVisible));
                OnPropertyChanged(nameof(IsSyncAlertVisible));
            });
        }

        /// <summary>
        /// Signs the user out: as on exit the open stretch ends and the day goes to the server while the user's token
        /// still holds; then the user context goes, and the window shows the sign-in.
        /// </summary>
        public async void LogoutCommandHandler()
        {
            try
            {
                _loggingManager.Info("User logged out from the tracker.");
                await _dayActivitySummaryService.ExitSync("User logged out", null);
                InMemoryDb.IsUserLogout = true;
                InMemoryDb.UserContextAppEntity = null;
                InMemoryDb.TrackerConfigFromServer = null;
                RefreshVisibilities();
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
        }

        public string SetDashboardUrl()
        {
            return InMemoryDb.UserContextAppEntity?.SiteUrl;
        }

        public string SetEditTimeUrl()
        {
            return InMemoryDb.UserContextAppEntity?.SiteUrl;
        }

        /// <summary>
        /// Returns from any tab or panel to the tracker's home view.
        /// </summary>
        public void SwitchToOtherRepresentation()
        {
            RefreshVisibilities();
            SwitchViewHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Syncs with the server again; the alert closes once the sync has run.
        /// </summary>
        public async void TryToTroubleShootSyncProblem()
        {
            try
            {
                IsFixingSyncProblem = true;
                await _serverService.TrySyncToServerAsync("Troubleshooting the sync problem", null).ConfigureAwait(false);
                IsSyncMessagePopupOpened = false;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
            finally
            {
                IsFixingSyncProblem = false;
                RefreshVisibilities();
            }
        }

        /// <summary>
        /// Refreshes the views from the day's activity again; the alert closes once they are refreshed.
        /// </summary>
        public async void TryToTroubleShootNotWorkStartingProblem()
        {
            try
            {
                IsFixingTrackingProblem = true;
                await _dayActivitySummaryService.RefreshViewsAsync().ConfigureAwait(false);
                IsNotStartedAlertMessagePopUpOpened = false;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
            finally
            {
                IsFixingTrackingProblem = false;
                RefreshVisibilities();
            }
        }

        /// <summary>
        /// Once the exit sync is done the host ends the program.
        /// </summary>
        private async void ExitCommandHandler()
        {
            try
            {
                InMemoryDb.IsExitInProgress = true;
                await _dayActivitySummaryService.ExitSync("User Requested", null);
                ApplicationUnityConfig.UnityContainer.Resolve<IOsSpecificOperationService>().Shutdown();
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
        }

        private void OnInMemoryDbPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IInMemoryDb.UserContextAppEntity) || e.PropertyName == nameof(IInMemoryDb.TrackerConfigFromServer)
                || e.PropertyName == nameof(IInMemoryDb.IsUserLogout) || e.PropertyName == nameof(IInMemoryDb.CanAskForViolationResponse)
                || e.PropertyName == nameof(IInMemoryDb.WorkTimeMatrixResponseModel))
            {
                RefreshVisibilities();
            }
            else if (e.PropertyName == nameof(IInMemoryDb.IdleConstructionIdleLogEntity))
            {
                // The idle detection's idle span: its countdown shows while it is built, the idle-time alert once it is complete.
                var idleLog = InMemoryDb.IdleConstructionIdleLogEntity;
                IsHalfIdleTimeVisible = idleLog != null && !idleLog.CompletedIdleCycle;
                IsIdleFullConfirmationVisible = idleLog?.CompletedIdleCycle == true;
            }
        }

        private void SetValue(ref bool field, bool value, string propertyName)
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
