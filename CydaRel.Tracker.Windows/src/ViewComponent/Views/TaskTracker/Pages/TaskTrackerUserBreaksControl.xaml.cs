/*
 * User breaks page that builds its XAML and binds to the user breaks view model from the shared
 * Unity container, running both steps through Utilities.TryCatch with a message naming the view.
 */
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Pages
{
    public partial class TaskTrackerUserBreaksControl : UserControl
    {
        public TaskTrackerUserBreaksControl()
        {
            Utilities.TryCatch("Entering into User Breaks view", () =>
            {
                InitializeComponent();
                DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IUserBreaksViewModel>();
            });
        }
    }
}
