/*
 * Xamarin.Forms popup view whose close click is handed to a view model fetched from the
 * application's Unity container, keeping the close logic out of the view.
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
    public partial class AppStoreLinkPopupControl : ContentView, IPlayStoreLinkPopUpControl
    {
        private readonly IPlayStoreViewModel _playStoreViewModel;
        public AppStoreLinkPopupControl()
        {
            InitializeComponent();
            // Resolved once, after the XAML is loaded, so every later click goes to this same
            // view-model instance.
            _playStoreViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IPlayStoreViewModel>();
        }
        private void OnAppStoreCloseClicked(object sender, System.EventArgs e)
        {
            // The sender and event arguments are ignored.
            _playStoreViewModel.ClosePlayStoreOptionCommandHandler();
        }
    }
}
