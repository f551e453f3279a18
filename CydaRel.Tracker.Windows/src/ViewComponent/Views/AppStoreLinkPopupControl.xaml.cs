/*
 * Code-behind for a popup control that resolves a store view model from the application's Unity
 * container and hands the close click to that model.
 */
using System;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    public partial class AppStoreLinkPopupControl : UserControl, IPlayStoreLinkPopUpControl
    {
        private readonly IPlayStoreViewModel _playStoreViewModel;

        public AppStoreLinkPopupControl()
        {
            InitializeComponent();
            // Resolved after InitializeComponent and kept only in this field, not assigned to
            // DataContext, so the close handler is its only user here.
            _playStoreViewModel 
                = ApplicationUnityConfig
                    .UnityContainer.Resolve<IPlayStoreViewModel>();
        }

        #region Event Handlers

        private void OnAppStoreCloseClicked(object sender, EventArgs e)
        {
            // The control does not change its own visibility; closing is left to the view model.
            _playStoreViewModel.ClosePlayStoreOptionCommandHandler();
        }

        #endregion
    }
}
