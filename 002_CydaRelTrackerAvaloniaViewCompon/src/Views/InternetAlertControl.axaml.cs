using Avalonia.Controls;
using Avalonia.Interactivity;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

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
        /// Hides the alert: the next failed call to the server shows it again.
        /// </summary>
        private void RefreshInternetClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is IInternetViewModel internetViewModel)
            {
                internetViewModel.IsInternetAvailable = true;
            }
        }
    }
}
