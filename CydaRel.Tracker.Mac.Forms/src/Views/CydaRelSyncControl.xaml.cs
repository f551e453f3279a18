/*
 * Xamarin.Forms view that loads its compiled XAML layout, then binds it to the sync view model
 * resolved from the application's Unity container.
 */
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CydaRelSyncControl : ContentView, ICydaRelSyncControl
    {
        public CydaRelSyncControl()
        {
            InitializeComponent();

            // Unity throws here if no ICydaRelSyncViewModel mapping is registered.
            BindingContext = ApplicationUnityConfig.UnityContainer.Resolve<ICydaRelSyncViewModel>();
        }
    }
}
