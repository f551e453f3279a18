/*
 * Shows a day's activity summary list bound to a view model taken from the application's Unity
 * container, and clears any row selection as soon as it is made.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using Unity;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeSummaryControl : ContentView, ITimeSummaryControl
    {
        public TimeSummaryControl()
        {
            InitializeComponent();
            BindingContext = ApplicationUnityConfig.UnityContainer.Resolve<IDayActivitySummaryViewModel>();
        }

        private void OnSummaryItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null undoes the selection, so rows stay display-only; the
            // resulting second event carries a null item and simply clears again.
            Utilities.TryCatch(action: () => SummaryList.SelectedItem = null);
        }
    }
}
