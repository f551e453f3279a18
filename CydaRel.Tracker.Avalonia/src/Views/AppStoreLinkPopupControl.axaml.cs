using Avalonia.Controls;
using Avalonia.Input;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The App Store QR popup (the Avalonia form of 011's AppStoreLinkPopupControl); closing goes through the
    /// shared play-store view model, like the Google Play popup.
    /// </summary>
    public partial class AppStoreLinkPopupControl : UserControl, IPlayStoreLinkPopUpControl
    {
        private readonly IPlayStoreViewModel _playStoreViewModel;

        public AppStoreLinkPopupControl()
        {
            InitializeComponent();
            _playStoreViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IPlayStoreViewModel>();
        }

        private void OnAppStoreCloseClicked(object sender, PointerPressedEventArgs e)
        {
            _playStoreViewModel.ClosePlayStoreOptionCommandHandler();
        }
    }
}
