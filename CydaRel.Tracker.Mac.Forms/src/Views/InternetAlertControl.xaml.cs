/*
 * Switches between an alert panel and a loading spinner, one visible at a time. On click it hides
 * the panel, runs the network check on a background task, stores the result in the bound view
 * model and shows the panel again.
 */
using System;
using System.Threading.Tasks;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InternetAlertControl : ContentView,IInternetAlertControl{
        
        public InternetAlertControl(){
            InitializeComponent();
            // Starts with the alert panel visible and the spinner hidden.
            ShowMessage(true);
        }

        /// <summary>
        /// Asks again whether the server can be reached, the spinner showing meanwhile: the alert hides only if it can.
        /// </summary>
        async void RefreshInternetClick(object sender, EventArgs e){
            // With any other binding context the click does nothing and the spinner never shows.
            if (BindingContext is IInternetViewModel internetViewModel){
                ShowMessage(false);
                var networkCheckingService = ApplicationUnityConfig.UnityContainer.Resolve<INetworkCheckingService>();
                // Task.Run keeps the check off the UI thread.
                internetViewModel.IsInternetAvailable = await Task.Run(networkCheckingService.CheckForInternetConnection);
                ShowMessage(true);
            }
        }

        /// <summary>
        /// The two flags are always set opposite.
        /// </summary>
        void ShowMessage(bool show){
            InternetControl.IsVisible = show;
            LoadingSpinner.IsVisible = !show;
        }

    }
}
