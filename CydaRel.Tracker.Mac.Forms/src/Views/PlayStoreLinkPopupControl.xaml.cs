/*
 * Shows a popup whose close click is passed to a view model that the control takes from the
 * application's Unity container when it is built.
 */
using System;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayStoreLinkPopupControl : ContentView, IPlayStoreLinkPopUpControl
    {
        private readonly IPlayStoreViewModel _playStoreViewModel;

        public PlayStoreLinkPopupControl()
        {
            InitializeComponent();
            // IPlayStoreViewModel must already be registered in the container before this control
            // is created.
            _playStoreViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IPlayStoreViewModel>();
        }

        void OnPlayStoreCloseClicked(object sender, EventArgs e)
        {
            // The control holds no close state of its own.
            _playStoreViewModel.ClosePlayStoreOptionCommandHandler();
        }
    }
}
