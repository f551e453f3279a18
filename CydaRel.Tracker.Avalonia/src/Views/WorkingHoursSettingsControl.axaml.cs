/*
 * Code-behind that loads the control's XAML and sets its DataContext to a view model resolved from
 * the application-wide Unity container.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public partial class WorkingHoursSettingsControl : UserControl, IWorkingHoursSettingsControl
{
    public WorkingHoursSettingsControl()
    {
        Utilities.TryCatch("Entering into Working Hours view", () =>
        {
            InitializeComponent();

            // Runs only if InitializeComponent did not throw, and needs IWorkingHoursViewModel
            // registered beforehand.
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IWorkingHoursViewModel>();
        });
    }
}
