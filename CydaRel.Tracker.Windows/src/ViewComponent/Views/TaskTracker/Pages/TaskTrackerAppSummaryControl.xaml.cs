/*
 * Summary page whose data context is the app summary view model resolved from the shared Unity
 * container. Its two Expander handlers each climb the visual tree from the Expander to the
 * enclosing DataGridRow and toggle that row's DetailsVisibility, so an Expander inside a row shows
 * or hides that row's details.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Pages
{
    /// <summary>
    /// Interaction logic for TaskTrackerAppSummaryControl.xaml
    /// </summary>
    public partial class TaskTrackerAppSummaryControl : UserControl, IAppSummaryViewControl
    {
        public TaskTrackerAppSummaryControl()
        {
            InitializeComponent();
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IAppSummaryViewModel>();
        }

        /// <summary>
        /// Climbs using VisualTreeHelper.GetParent and stops at the first DataGridRow; if the
        /// parent is null or is not a Visual first, the handler ends without changing anything.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            DependencyObject parentObject = sender as Visual;
            while (parentObject != null)
            {
                if (parentObject is DataGridRow)
                {
                    // The value is flipped rather than set: Visible becomes Collapsed, and any
                    // other value becomes Visible.
                    if (((DataGridRow)parentObject).DetailsVisibility == Visibility.Visible)
                    {
                        ((DataGridRow)parentObject).DetailsVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ((DataGridRow)parentObject).DetailsVisibility = Visibility.Visible;
                    }
                    // Only the nearest enclosing row changes, even when grids are nested.
                    return;
                }
                else
                    parentObject = VisualTreeHelper.GetParent(parentObject) as Visual;
            }
        }

        /// <summary>
        /// Same walk and toggle as Expander_Expanded, so collapsing flips the nearest row's details
        /// rather than forcing them hidden.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            DependencyObject parentObject = sender as Visual;
            while (parentObject != null)
            {
                if (parentObject is DataGridRow)
                {
                    if (((DataGridRow)parentObject).DetailsVisibility == Visibility.Visible)
                    {
                        ((DataGridRow)parentObject).DetailsVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ((DataGridRow)parentObject).DetailsVisibility = Visibility.Visible;
                    }
                    return;
                }
                else
                    parentObject = VisualTreeHelper.GetParent(parentObject) as Visual;
            }
        }
    }
}
