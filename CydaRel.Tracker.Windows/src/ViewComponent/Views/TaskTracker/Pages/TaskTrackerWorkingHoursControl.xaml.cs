/*
 * Working hours page that builds its XAML and takes its data context from the working hours view
 * model in the shared Unity container.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Windows.ViewComponent.ViewModels;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Pages
{
    public partial class TaskTrackerWorkingHoursControl : UserControl, IWorkingHoursSettingsControl
    {
        public TaskTrackerWorkingHoursControl()
        {
            Utilities.TryCatch("Entering into Task Based Working Hours view", () =>
            {
                // Both steps run inside one Utilities.TryCatch call labelled for this view, and
                // the resolve fails if IWorkingHoursViewModel has no registration.
                InitializeComponent();
                DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IWorkingHoursViewModel>();
            });
        }
    }
}
