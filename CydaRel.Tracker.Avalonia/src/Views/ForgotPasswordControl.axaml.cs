using Avalonia.Controls;
using Avalonia.Input;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The password reset (the Avalonia form of 011's ForgotPasswordControl): the email gets a one-time password,
    /// which lets the user set a new password.
    /// </summary>
    public partial class ForgotPasswordControl : UserControl, IForgotPasswordControl
    {
        private readonly IForgotPasswordViewModel _forgotPasswordViewModel;

        public ForgotPasswordControl()
        {
            InitializeComponent();
            _forgotPasswordViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IForgotPasswordViewModel>();
            DataContext = _forgotPasswordViewModel;
        }

        private void OnRequestForSigninNavigation(object sender, PointerPressedEventArgs e)
        {
            _forgotPasswordViewModel.UserRequestedToSigninHandler();
        }
    }
}
