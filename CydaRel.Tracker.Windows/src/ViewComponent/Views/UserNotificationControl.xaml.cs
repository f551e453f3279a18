/*
 * Code-behind for a notification control that binds to the notification view model from the Unity
 * container and moves focus when the break-reminder selection changes.
 */
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    public partial class UserNotificationControl : UserControl,IUserNotificationControl
    {
        public UserNotificationControl()
        {
            InitializeComponent();
            DataContext 
                = ApplicationUnityConfig
                    .UnityContainer.Resolve<IUserNotificationViewModel>();
        }

        private void OnBreakReminderSelectionChanged(object sender,
        SelectionChangedEventArgs e)
        {
            // Moves keyboard focus away from the selector to the element named
            // UserNotificationControlName; Focus has no effect if that element cannot take focus.
            UserNotificationControlName.Focus();
        }
    }
}
