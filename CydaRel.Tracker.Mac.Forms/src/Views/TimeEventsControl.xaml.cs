/*
 * A XAML-compiled Xamarin Forms content view that builds its controls and binds them to a
 * time-events view model taken from the shared Unity container.
 */
using System.Runtime.CompilerServices;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeEventsControl : ContentView, ITimeEventsControl
    {
        public TimeEventsControl()
        {
            InitializeComponent();
            // Whether instances share one view model depends on how the container registers it.
            BindingContext = ApplicationUnityConfig.UnityContainer.Resolve<ITimeEventsViewModel>();
           
        }
    }
}
