using System;
using System.Linq;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Entities;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The forgot-password flow of the sign-in screen in three steps: the email address gets a
    /// one-time password (OTP) from the server by mail, the user enters it, then the new password
    /// typed twice goes to the server with the OTP. The server checks the OTP.
    /// </summary>
    public class ForgotPasswordViewModel : ViewModelBase, IForgotPasswordViewModel
    {
        #region Private Fields

        private readonly IUserService _userService;
        private readonly ITaskWrapper _taskWrapper;
        private readonly ILoggingManager _loggingManager;
        private string _emailAddress;
        private string _oneTimePassword;
        private string _newPassword;
        private string _confirmPassword;
        private string _emailValidationMessage;
        private bool _isOtpViewVisible;
        private bool _isResetPasswordVisible;

        #endregion Private Fields

        #region Constructors

        public ForgotPasswordViewModel(IUserService userService, ITaskWrapper taskWrapper, ILoggingManager loggingManager)
        {
            _userService = userService;
            _taskWrapper = taskWrapper;
            _loggingManager = loggingManager;
            GenerateOtpCommand = new RelayCommand(GenerateOtpCommandHandler);
            SubmitOtpCommand = new RelayCommand(SubmitOtpCommandHandler);
            ResetPasswordCommand = new RelayCommand(ResetPasswordCommandHandler);
        }

        #endregion Constructors

        #region Events

        public event EventHandler UserRequestedToSignin;

        public event EventHandler SuccessfulPasswordResetHandler;

        #endregion Events

        #region Commands

        public RelayCommand GenerateOtpCommand { get; }

        public RelayCommand SubmitOtpCommand { get; }

        public RelayCommand ResetPasswordCommand { get; }

        #endregion Commands

        #region Public Properties

        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                _emailAddress = value;
                OnPropertyChanged(nameof(EmailAddress));
            }
        }

        public string OneTimePassword
        {
            get => _oneTimePassword;
            set
            {
                _oneTimePassword = value;
                OnPropertyChanged(nameof(OneTimePassword));
            }
        }

        public string NewPassword
        {
            get => _newPassword;
            set
            {
                _newPassword = value;
                OnPropertyChanged(nameof(NewPassword));
            }
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                _confirmPassword = value;
                OnPropertyChanged(nameof(ConfirmPassword));
            }
        }

        public string EmailValidationMessage
        {
            get => _emailValidationMessage;
            set
            {
                _emailValidationMessage = value;
                OnPropertyChanged(nameof(EmailValidationMessage));
            }
        }

        /// <summary>
        /// Turns true once the server has mailed an OTP and stays true through the reset step, whose
        /// panel lies over the OTP panel.
        /// </summary>
        public bool IsOtpViewVisible
        {
            get => _isOtpViewVisible;
            private set
            {
                _isOtpViewVisible = value;
                OnPropertyChanged(nameof(IsOtpViewVisible));
            }
        }

        public bool IsResetPasswordVisible
        {
            get => _isResetPasswordVisible;
            private set
            {
                _isResetPasswordVisible = value;
                OnPropertyChanged(nameof(IsResetPasswordVisible));
            }
        }

        #endregion Public Properties

        #region Command Handlers

        public void GenerateOtpCommandHandler()
        {
            if (string.IsNullOrWhiteSpace(EmailAddress))
            {
                EmailValidationMessage = "Please enter your email address";
                return;
            }

            EmailValidationMessage = null;
            IsBusy = true;
            _taskWrapper.ExecuteAsyncFunctionInNewThread("Requesting OTP to reset the password", async () =>
            {
                try
                {
                    var result = await _userService.GetOtpToResetPasswordFromEmailId(EmailAddress.Trim(), null);
                    if (result != null && result.Success)
                    {
                        _loggingManager.Info("OTP to reset the password was sent");
                        OneTimePassword = null;
                        IsOtpViewVisible = true;
                    }
                    else
                    {
                        EmailValidationMessage = ServerMessage(result, "Could not send the OTP. Please try again.");
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        public void SubmitOtpCommandHandler()
        {
            if (string.IsNullOrWhiteSpace(OneTimePassword))
            {
                EmailValidationMessage = "Please enter the OTP sent to your email address";
                return;
            }

            EmailValidationMessage = null;
            IsResetPasswordVisible = true;
        }

        public void ResetPasswordCommandHandler()
        {
            if (string.IsNullOrEmpty(NewPassword))
            {
                EmailValidationMessage = "Please enter the new password";
                return;
            }

            if (NewPassword != ConfirmPassword)
            {
                EmailValidationMessage = "New password and confirm password do not match";
                return;
            }

            EmailValidationMessage = null;
            IsBusy = true;
            var updatePasswordUiEntity = new UpdatePasswordUiEntity
            {
                EmailId = EmailAddress?.Trim(),
                Otp = OneTimePassword?.Trim(),
                NewPassword = NewPassword
            };
            _taskWrapper.ExecuteAsyncFunctionInNewThread("Resetting the password", async () =>
            {
                try
                {
                    var result = await _userService.ResetPassword(updatePasswordUiEntity);
                    if (result != null && result.Success)
                    {
                        _loggingManager.Info("Password was reset");
                        ClearFlow();
                        SuccessfulPasswordResetHandler?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        EmailValidationMessage = ServerMessage(result, "Could not reset the password. Please try again.");
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        public void UserRequestedToSigninHandler()
        {
            ClearFlow();
            UserRequestedToSignin?.Invoke(this, EventArgs.Empty);
        }

        #endregion Command Handlers

        #region Private Methods

        /// <summary>
        /// Back to the first step with nothing typed, for the next time the flow opens.
        /// </summary>
        private void ClearFlow()
        {
            OneTimePassword = null;
            NewPassword = null;
            ConfirmPassword = null;
            EmailValidationMessage = null;
            IsResetPasswordVisible = false;
            IsOtpViewVisible = false;
        }

        private static string ServerMessage(PrivoNorJsonResult result, string fallback)
        {
            var message = result?.ApiResponseMessages?.FirstOrDefault()?.Message;
            return string.IsNullOrWhiteSpace(message) ? fallback : message;
        }

        #endregion Private Methods
    }
}
