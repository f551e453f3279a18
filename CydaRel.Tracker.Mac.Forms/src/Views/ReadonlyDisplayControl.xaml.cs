/*
 * Builds a compiled-XAML content view and binds it to a tracking view model that the shared Unity
 * container supplies when the view is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using CydaRel.Tracker.Mac.Forms.ViewComponent.Views.Settings;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;



namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
		[XamlCompilation(XamlCompilationOptions.Compile)]
		public partial class ReadonlyDisplayControl : ContentView, IReadonlyDisplayControl
		{
				public ReadonlyDisplayControl()
				{
						InitializeComponent();
						// The view model is resolved on every construction, so the container's
						// registration decides whether several controls share one view model.
						this.BindingContext = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
				}
		}
}
