/*
 * Drives a reminder popup that asks the user to start or resume work, holding its text, button
 * label, visibility and the action the button runs. Each reminder method first calls
 * EnableThePopup, which returns true to suppress the popup and otherwise makes it visible and
 * returns false. A shown reminder logs a tracker event, brings the tracker window forward on the
 * UI thread, and stores a NotificationAction that starts or resumes tracking and then closes the
 * popup. Close and the notification command cancel the shared static reminders token source; the
 * close button instead runs the not-now callback.
 */
using System;
using Unity;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ApplicationCommands.MainQueue;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using ITrackerInteractiveControl = CydaRel.Tracker.Core.ViewComponent.Interfaces.Views.ITrackerInteractiveControl;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class UserNotificationViewModel : ViewModelBase, IUserNotificationViewModel
    {
        private readonly ILoggingManager _loggingManager;
        private readonly IUnityContainer _unityContainer;
        private readonly ITaskWrapper _taskWrapper;
        private readonly ISilentModeHelper _silentModeHelper;
        private string _notificationText;
        private string _notificationActionName;
        private bool _isVisible;
        /// <summary>
        /// Dismissal callback supplied by RemindToStartWork; it may be null, and RemindBreak leaves
        /// it as it was.
        /// </summary>
        private Action _notNowAction;

        public UserNotificationViewModel(
            ILoggingManager loggingManager,
            IUnityContainer unityContainer,
            ITaskWrapper taskWrapper,
            ISilentModeHelper silentModeHelper,
            IInMemoryDb inMemoryDb)
        {
            _loggingManager = loggingManager;
            _unityContainer = unityContainer;
            _taskWrapper = taskWrapper;
            _silentModeHelper = silentModeHelper;
            InMemoryDb = inMemoryDb;
            NotificationCommand = new RelayCommand(NotificationCommandHandler);
            // The close button is bound to HandleNotNowUserAction rather than Close, so dismissing
            // runs the not-now callback and does not cancel the reminders token source.
            CloseNotificationCommand = new RelayCommand(HandleNotNowUserAction);
        }
        /// <summary>
        /// Hides the popup before the callback so it disappears even if the callback throws; any
        /// exception is logged and not rethrown.
        /// </summary>
        public void HandleNotNowUserAction()
        {
            try
            {
                IsVisible = false;
                _notNowAction?.Invoke();
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex);
            }
        }
        public IInMemoryDb InMemoryDb { get; }

        public string NotificationText
        {
            get => _notificationText;
            set
            {
                _notificationText = value;
                OnPropertyChanged(nameof(NotificationText));
            }
        }

        public string NotificationActionName
        {
            get => _notificationActionName;
            set
            {
                _notificationActionName = value;
                OnPropertyChanged(nameof(NotificationActionName));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Overwritten by each reminder; the notification command runs whatever is stored here.
        /// </summary>
        public Action NotificationAction { get; set; }
        public RelayCommand NotificationCommand { get; }
        public RelayCommand CloseNotificationCommand { get; }
        public bool IsIdleNotification { get; set; }

        /// <summary>
        /// Runs the stored action, then cancels the reminders token source; the reminder actions
        /// already call Close, which cancels too, and a second Cancel has no further effect. With
        /// no action stored, only a warning is logged.
        /// </summary>
        public void NotificationCommandHandler()
        {
            _loggingManager.Info("Notification Command Handler");

            if (NotificationAction != null)
            {
                NotificationAction();
                SetTrackRemindersCommand.RemindersCancellationTokenSource?.Cancel();
            }
            else
            {
                _loggingManager.Warn("Notification Command Handler");
            }
        }

        /// <summary>
        /// Exceptions from hiding or cancelling are logged, not rethrown.
        /// </summary>
        public void Close()
        {
            try
            {
                IsVisible = false;
                SetTrackRemindersCommand.RemindersCancellationTokenSource?.Cancel();
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex);
            }
        }

        /// <summary>
        /// Returns at once when EnableThePopup returns true; otherwise the popup is already visible
        /// before the event is logged and the text is set.
        /// </summary>
        public void RemindToStartWork(int reminderNumber, Action notNowAction = null)
        {
             if(EnableThePopup()) return;
            InMemoryDb.AddTrackerEvent("Start Work Reminder");

            _notNowAction = notNowAction;
            _taskWrapper.ExecuteFunctionInUiThread("Highlight window on start working reminder", ()=>
            {
                ITrackerInteractiveControl trackerInteractiveControl = _unityContainer.Resolve<ITrackerInteractiveControl>();
                trackerInteractiveControl.BringToForeground();
            }
            );

            NotificationText = "Would you like to start working?";
            NotificationActionName = "Start Working";

            // Resolved when the reminder is shown and captured by the action, so the button later
            // uses this same instance.
            var trackingRepresentationViewModel = _unityContainer.Resolve<ITrackingRepresentationViewModel>();
            NotificationAction = () =>
            {
                trackingRepresentationViewModel.StartCommand.Execute(null);
                Close();
            };
        }

        public void RemindBreak(int reminderNumber)
        {
            if (EnableThePopup()) return;
            InMemoryDb.AddTrackerEvent("Break Reminder");


            _taskWrapper.ExecuteFunctionInUiThread("Highlight window on auto resume break", ()=>
                {
                    // Silent mode is checked again when the UI-thread work actually runs, so a
                    // switch to silent mode in between keeps the window in the background.
                    if (!_silentModeHelper.IsTheApplicationRunningInSilentMode())
                    {
                        ITrackerInteractiveControl trackerInteractiveControl = _unityContainer.Resolve<ITrackerInteractiveControl>();
                        trackerInteractiveControl?.BringToForeground();
                    }
                }
            );

            NotificationText = "Would you like to continue working?";
            NotificationActionName = "Resume Working";

            var trackingRepresentationViewModel = _unityContainer.Resolve<ITrackingRepresentationViewModel>();
            NotificationAction = () =>
            {
                var taskTrackerService = _unityContainer.Resolve<ITaskTrackerService>();
                // Resumes through the task tracker service unless it is missing or in PreInstall
                // mode, in which case the tracking view model's ResumeCommand is used.
                if (taskTrackerService != null && taskTrackerService.CurrentMode != TaskTrackerMode.PreInstall)
                {
                    taskTrackerService.ResumeAsync();
                }
                else
                {
                    trackingRepresentationViewModel.ResumeCommand.Execute(null);
                }
                Close();
            };
        }

        /// <summary>
        /// Checks run in order: exit in progress, silent mode, pausing not allowed or
        /// UserPreferredTracking of 0, then idle status, no active shift at the current UTC time, a
        /// finished day, or a half-idle or full idle prompt showing. The last group returns true
        /// without logging. IsVisible is set only on the false path.
        /// </summary>
        private bool EnableThePopup()
        {
            if (InMemoryDb.IsExitInProgress)
            {
                _loggingManager.Info(
                    "Exit in progress. Suppressing the user notification reminder popup.");
                return true;
            }

            if (_silentModeHelper.IsTheApplicationRunningInSilentMode())
            {
                _loggingManager.Info("Silent mode. ignoring setting reminders.");
                return true;
            }

            var trackerInteractiveViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel>();
            if (trackerInteractiveViewModel != null)
            {
                // Store popups are hidden once the first two checks pass, even if a later check
                // then suppresses the reminder.
                trackerInteractiveViewModel.IsAppStorePopupVisible = false;
                trackerInteractiveViewModel.IsPlayStorePopupVisible = false;
            }

            if (InMemoryDb.TrackerConfigFromServer.InteractiveModeSettings.AbilityToPause == false
                || InMemoryDb.UserContextAppEntity.UserPreferredTracking == 0)
            {
                _loggingManager.Info("Readonly mode. ignoring setting reminders.");
                return true;
            }

            var dayActivitySummaryService = ApplicationUnityConfig.UnityContainer.Resolve<IDayActivitySummaryService>();
            if (dayActivitySummaryService.GetTheCurrentStatus() == TrackerStatusEnum.Idle ||
                !InMemoryDb.IsThereAnActiveShiftNow(_unityContainer.Resolve<IApplicationDateTimeService>().GetCurrentUtcDateTime()) ||
                InMemoryDb.TimeSummaryAppEntity?.FinishDateTimeEntity != null ||
                trackerInteractiveViewModel is { IsHalfIdleTimeVisible: true } ||
                trackerInteractiveViewModel is { IsIdleFullConfirmationVisible: true })
            {
                return true;
            }

            _loggingManager.Info("Showing the user notification popup (IsVisible = true).");
            IsVisible = true;
            return false;
        }
    }
}
