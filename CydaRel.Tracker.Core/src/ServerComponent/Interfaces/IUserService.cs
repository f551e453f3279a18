using System;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ServerComponent.Entities;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ServerComponent.Interfaces;

/// <summary>
/// Login, password, device and manager-mail calls to the server.
/// </summary>
public interface IUserService
{
    /// <summary>
    /// Null unless the server accepted the mail and answered with data.
    /// </summary>
    Task<SendPauseEmailToManagerOutputModel> SendPauseStatusMailToManager(SendPauseOrResumeEmailToManagerInputModel sendPauseOrResumeEmailToManagerInputModel);

    Task<bool> SendResumeStatusMailToManager(SendPauseOrResumeEmailToManagerInputModel sendPauseOrResumeEmailToManagerInputModel);

    /// <summary>
    /// True when the server sent the behaviour rule violation mail.
    /// </summary>
    Task<bool> SendActivityActionBehaviourRuleViolatedEmail(ApplicationTimeRestrictionEmailModel applicationTimeRestrictionEmailModel);

    /// <summary>
    /// Asks the server to mail a one-time password for resetting the password; null when the call threw.
    /// </summary>
    Task<PrivoNorJsonResult> GetOtpToResetPasswordFromEmailId(string email, Guid? companyId);

    /// <summary>
    /// Sends the one-time password and the new password; null when the call threw or the reply was blank.
    /// </summary>
    Task<PrivoNorJsonResult> ResetPassword(UpdatePasswordUiEntity resetPasswordUiEntity);

    /// <summary>
    /// Signs in with the user name and password; null when the call threw or the reply was blank.
    /// </summary>
    Task<PrivoNorJsonResult> GetLoggedInEntityFromServer(LoginInputUiEntity loginInputUiEntity);

    /// <summary>
    /// Signs in to the company the user picked.
    /// </summary>
    Task<PrivoNorJsonResult> LoginWithSelectedCompany(CompanyLoginCredentialsUiEntity loginCredentialsUiEntity);

    /// <summary>
    /// False when the server turns the signed-in user's bearer token down.
    /// </summary>
    Task<bool> CheckTrackerBearerTokenHealth();
}
