using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InternetAlertControl : ContentView,IInternetAlertControl{
        
        /// <summary>
        /// Builds the XAML tree; InternetControl and LoadingSpinner stay null until
        /// InitializeComponent has run, so touch them only afterwards.
        /// </summary>
        public InternetAlertControl(){
            InitializeComponent();
        }

        void RefreshInternetClick(object sender, EventArgs e){ 

        }

    }
}
