using Avalonia.Controls;
using Avalonia.Input;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Models;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The sign-in form (the Avalonia form of 011's LoginView): email and password, or the company to sign in to
    /// when the user belongs to several.
    /// </summary>
    public partial class LoginView : UserControl, ILoginView
    {
        private readonly ILoginViewModel _loginViewModel;

        public LoginView()
        {
            InitializeComponent();
            _loginViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ILoginViewModel>();
            DataContext = _loginViewModel;
            // A sign-out starts the form again: the password box is emptied by its binding, the focus goes to the email.
            _loginViewModel.InitializeLogin += (_, _) => global::Avalonia.Threading.Dispatcher.UIThread.Post(() => EmailTextBox.Focus());
        }

        private void OnForgotPasswordClicked(object sender, PointerPressedEventArgs e)
        {
            _loginViewModel.NavigateToForgotPasswordScreen();
        }

        private void OnLogoClicked(object sender, PointerPressedEventArgs e)
        {
            Utilities.TryCatch("Opening the CydaRel site", () => _loginViewModel.GoToCydaRelCommand.Execute(null));
        }

        private void OnCompanySelected(object sender, PointerPressedEventArgs e)
        {
            Utilities.TryCatch(null, () =>
            {
                // The pressed row's DataContext is its item of CompaniesList.
                if ((sender as Control)?.DataContext is CompanyUiEntity selectedCompanyEntity)
                {
                    _loginViewModel.CompanyLogin(selectedCompanyEntity);
                }
            });
        }
    }
}
