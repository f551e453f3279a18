/*
 * Loads its XAML layout, then binds to the tracking representation view model taken from the
 * shared Unity container.
 */
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PauseOrResumeControl : ContentView, IPauseOrResumeControl
    {
        public PauseOrResumeControl()
        {
            InitializeComponent();

            // ITrackingRepresentationViewModel must be registered in
            // ApplicationUnityConfig.UnityContainer before this view is built; that registration
            // decides whether views share one instance.
            ITrackingRepresentationViewModel trackingRepresentationViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
            // property binding.
            this.BindingContext = trackingRepresentationViewModel;
        }
    }
}
