/*
 * Options page that takes its data context from the interactive tracker view model in the shared
 * Unity container. Whenever the break reminder selection changes, it moves keyboard focus to the
 * element named MoreOptionsControlName.
 */
using System.Windows;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Windows.ViewComponent.ViewModels;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Pages
{
    public partial class TaskTrackerMoreOptionsControl : UserControl, IMoreOptionsControl
    {
        public TaskTrackerMoreOptionsControl()
        {
            InitializeComponent();
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel>();
        }
        private void OnBreakReminderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Focus only moves if that element is focusable and visible.
            MoreOptionsControlName.Focus();
        }
    }
}
