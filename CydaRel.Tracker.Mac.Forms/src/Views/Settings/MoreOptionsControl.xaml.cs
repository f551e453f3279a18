/*
 * Builds a Xamarin.Forms settings view whose XAML bindings read from a tracker view model taken
 * from the application's shared Unity container.
 */
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views.Settings {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreOptionsControl : ContentView, IMoreOptionsControl {
        public MoreOptionsControl () {
            InitializeComponent ();
            // The view model is resolved once per constructed control, and bindings in the XAML
            // resolve against whatever instance the container returns.
            BindingContext = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel> ();
        }
    }
}
