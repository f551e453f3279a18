/*
 * Contract for a password-reset view model: callers set the new and confirming passwords, call
 * handlers to generate an OTP, reset, or ask to sign in, and subscribe to events for sign-in
 * requests and successful resets.
 */
using System;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

public interface IForgotPasswordViewModel
{
    #region ReadOnly Property Declarations

    /// <summary>
    /// Read-only here, so callers can check the OTP view's visibility but never set it.
    /// </summary>
    bool IsOtpViewVisible { get; }

    #endregion

    #region Property Declarations

    string EmailValidationMessage { get; set; }

    string NewPassword { get; set; }

    string ConfirmPassword { get; set; }

    #endregion

    #region Event Declarations

    void GenerateOtpCommandHandler();

    void ResetPasswordCommandHandler();

    void UserRequestedToSigninHandler();

    event EventHandler UserRequestedToSignin;

    event EventHandler SuccessfulPasswordResetHandler;

    #endregion

}
