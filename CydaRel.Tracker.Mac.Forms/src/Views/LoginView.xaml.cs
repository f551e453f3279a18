/*
 * Code-behind for the login page. The constructor resolves the login view model and logging
 * manager from the application's Unity container, makes the view model the page's binding context,
 * and subscribes to its InitializeLogin event. Taps on forgot-password and on a company label are
 * forwarded to the view model.
 */
using System;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Models;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#pragma warning disable 612
namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ILoginView
    {
        private readonly ILoginViewModel _loginViewModel;
        private readonly ILoggingManager _loggingManager;

        public LoginView()
        {
            InitializeComponent();
            // Resolved from the static container, so ApplicationUnityConfig must be set up before
            // this page is constructed.
            _loginViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ILoginViewModel>();
            _loggingManager = ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();
            // Set after InitializeComponent so the elements built from XAML inherit the view model
            // for their bindings.
            BindingContext = _loginViewModel;
            // The view model keeps a reference to this page through this handler.
            _loginViewModel.InitializeLogin += OnInitializeLogin;
        }

        private void OnInitializeLogin(object sender, EventArgs e)
        {

        }

        private void OnEmailBoxKeyBoardFocussed(object sender, FocusEventArgs e)
        {

        }

        private void OnEmailBoxKeyBoardFocusLost(object sender, FocusEventArgs e)
        {

        }

        private void OnPasswordChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void OnPasswordBoxKeyboardFocussed(object sender, FocusEventArgs e)
        {

        }

        private void OnPasswordBoxFocusLost(object sender, FocusEventArgs e)
        {

        }

        private void OnForgotPasswordClicked(object sender, EventArgs e)
        {
            _loginViewModel.NavigateToForgotPasswordScreen();
        }

        private void OnCompanySelected(object sender, EventArgs e)
        {
            Utilities.TryCatch(null, () =>
            {
                // The tapped label's binding context should be a CompanyUiEntity; any other
                // context makes the as-cast null and the tap is ignored.
                var selectedCompanyEntity = ((Label)sender).BindingContext as CompanyUiEntity;
                if (selectedCompanyEntity != null)
                {
                    _loggingManager.Info("_loginViewModel.CompanyLogin.");
                    _loginViewModel.CompanyLogin(selectedCompanyEntity);
                }
            });

        }

        private void OnLoginClicked(object sender, EventArgs e)
        {

        }
    }
}
