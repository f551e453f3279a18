using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The alert shown while the server cannot be reached (the Avalonia form of 011's InternetAlertControl); its
    /// DataContext is the main window's internet view model.
    /// </summary>
    public partial class InternetAlertControl : UserControl, IInternetAlertControl
    {
        public InternetAlertControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Asks again whether the server can be reached: the alert hides only if it can.
        /// </summary>
        private async void RefreshInternetClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is IInternetViewModel internetViewModel)
            {
                var networkCheckingService = ApplicationUnityConfig.UnityContainer.Resolve<INetworkCheckingService>();
                internetViewModel.IsInternetAvailable = await Task.Run(networkCheckingService.CheckForInternetConnection);
            }
        }
    }
}
