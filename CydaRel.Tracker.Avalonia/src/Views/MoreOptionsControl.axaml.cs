using Avalonia.Controls;
using Avalonia.Input;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The More tab (the Avalonia form of 011's MoreOptionsControl): sync, logout, exit and the tracker's version
    /// and clock.
    /// </summary>
    public partial class MoreOptionsControl : UserControl, IMoreOptionsControl
    {
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;

        public MoreOptionsControl()
        {
            InitializeComponent();
            _trackerInteractiveViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel>();
            DataContext = _trackerInteractiveViewModel;
        }

        private void OnLogoutClicked(object sender, PointerPressedEventArgs e)
        {
            Utilities.TryCatch("On Logout clicked...", () => _trackerInteractiveViewModel.LogoutCommand.Execute(null));
        }

        private void OnExitClicked(object sender, PointerPressedEventArgs e)
        {
            Utilities.TryCatch("On Exit clicked...", () => _trackerInteractiveViewModel.ExitCommand.Execute(null));
        }
    }
}
