using System;
using System.ComponentModel;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces;

/// <summary>
/// Property changes are raised so a bound view can redraw the notification.
/// </summary>
public interface IUserNotificationViewModel: INotifyPropertyChanged
{
    void RemindBreak(int reminderNumber);

    void Close();

    /// <summary>
    /// notNowAction is optional and may be null when no deferral handling is needed.
    /// </summary>
    void RemindToStartWork(int reminderNumber, Action notNowAction = null);

    bool IsVisible { get; set; }

    string NotificationActionName { get; set; }

    string NotificationText { get; set; }

    RelayCommand NotificationCommand { get; }

    RelayCommand CloseNotificationCommand { get; }

    /// <summary>
    /// True when the notification asks an idle user to click to start working again (one button, no "Not Now").
    /// </summary>
    bool IsIdleNotification { get; set; }
}
