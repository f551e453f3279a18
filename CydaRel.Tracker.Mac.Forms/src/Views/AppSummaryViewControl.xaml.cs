/*
 * A Xamarin.Forms view that takes its data bindings from an IAppSummaryViewModel, resolved from
 * the application's shared Unity container when the control is constructed.
 */
using Unity;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppSummaryViewControl : ContentView, IAppSummaryViewControl
    {
        public AppSummaryViewControl()
        {
            InitializeComponent();

            // IAppSummaryViewModel must already be registered in the container, or this resolve
            // throws.
            BindingContext = ApplicationUnityConfig.UnityContainer.Resolve<IAppSummaryViewModel>();
        }
    }
}
