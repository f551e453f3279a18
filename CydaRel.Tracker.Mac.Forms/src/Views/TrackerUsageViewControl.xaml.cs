/*
 * A XAML content view that, when constructed, takes the ITrackerUsageViewModel resolved from the
 * application's shared Unity container as its binding context.
 */
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackerUsageViewControl : ContentView, ITrackerUsageViewControl
    {
        public TrackerUsageViewControl()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so the bindings declared in the XAML apply to
            // the resolved view model; the container is asked on every construction.
            BindingContext = ApplicationUnityConfig
                .UnityContainer.Resolve<ITrackerUsageViewModel>();
        }
    }
}
