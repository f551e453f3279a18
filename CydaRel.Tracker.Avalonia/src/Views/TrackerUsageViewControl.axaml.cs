using Avalonia;

using Avalonia.Controls;
using Unity;

using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// This class is the code behind for <see cref="TrackerUsageViewControl"/> class and implements <see cref="ITrackerUsageViewControl"/> interface.
    /// </summary>
    public partial class TrackerUsageViewControl : UserControl, ITrackerUsageViewControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrackerUsageViewControl"/> class. To achieve Dependency Injection.
        /// </summary>
        public TrackerUsageViewControl()
        {
            InitializeComponent();
            // The container must be configured before this control is created, since Unity throws
            // if ITrackerUsageViewModel is unregistered. The XAML's compiled bindings expect this
            // interface type.
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerUsageViewModel>();
        }
    }
}
