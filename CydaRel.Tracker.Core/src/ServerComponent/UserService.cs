/*
 * Serves the client's login, password, desktop-assignment, token and manager-alert requests, each
 * sent through the injected API wrapper and turned from JSON into a PrivoNorJsonResult or a value
 * read from its Data. Methods log Enter and Exit around their work, and most catch every
 * exception, log it and return a fallback (null, false, an empty string or an empty list) instead
 * of throwing. The idle, suspicious, work-start and late alert senders check the connection first
 * and only log the outcome. Where Data has to become a typed model, it is written back to JSON and
 * parsed again.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Entities;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ServerComponent
{
    public class UserService : IUserService
    {
        /// <summary>
        /// All server traffic goes through this wrapper; PostEntityToApi hands back the raw reply
        /// text, which each method parses itself, while the GET helper returns an already typed
        /// result.
        /// </summary>
        private readonly IApiWrapper _apiWrapper;

        /// <summary>
        /// Read only by the idle, suspicious, work-start and late alert senders, which skip the
        /// post when it reports no connection.
        /// </summary>
        private readonly INetworkCheckingService _networkCheckingService;

        private readonly ILoggingManager _loggingManager;
        public UserService(IApiWrapper apiWrapper, INetworkCheckingService networkCheckingService, ILoggingManager loggingManager)
        {
            _apiWrapper = apiWrapper;
            _networkCheckingService = networkCheckingService;
            _loggingManager = loggingManager;
        }

        /// <summary>
        /// Posts the login input and returns the parsed reply, or null when the reply is blank or
        /// the post or parse throws; no exception reaches the caller.
        /// </summary>
        public async Task<PrivoNorJsonResult> GetLoggedInEntityFromServer(LoginInputUiEntity loginInputUiEntity)
        {
            try
            {
                _loggingManager.Enter(nameof(UserService) + " " + nameof(GetLoggedInEntityFromServer));
                var userDetailsResponse = await _apiWrapper.PostEntityToApi("api/LoginApi/AuthoriseUserFromAgentAndAutoAssignDesktop", loginInputUiEntity)
                    .ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(userDetailsResponse))
                {
                    return JsonConvert.DeserializeObject<PrivoNorJsonResult>(userDetailsResponse);
                }
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
                // On failure this Exit is logged in addition to the one in finally, so a failed
                // call writes two exit lines with different texts.
                _loggingManager.Exit("Get Logged in Entity From Server()");
            }
            finally
            {
                // Runs on every path, including the early return of a parsed reply.
                _loggingManager.Exit(nameof(UserService) + " " + nameof(GetLoggedInEntityFromServer));
            }
            return null;
        }

        /// <summary>
        /// Has no try block, so a failed post or an unparsable reply reaches the caller as an
        /// exception; Exit is logged only on the blank-reply path, not when a parsed result is
        /// returned.
        /// </summary>
        public async Task<PrivoNorJsonResult> LoginWithSelectedCompany(CompanyLoginCredentialsUiEntity loginCredentialsUiEntity)
        {
            _loggingManager.Enter(nameof(UserService) + " " + nameof(LoginWithSelectedCompany));
            var result = await _apiWrapper.PostEntityToApi("api/LoginApi/AuthoriseUserForACompanyFromAgentAndAutoAssignDesktop", loginCredentialsUiEntity);
            if (!string.IsNullOrWhiteSpace(result))
            {
                return JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
            }
            _loggingManager.Exit(nameof(UserService) + " " + nameof(LoginWithSelectedCompany));
            return null;
        }

        public async Task<PrivoNorJsonResult> SendResetPasswordLink(string email)
        {
            try
            {
                _loggingManager.Enter(nameof(UserService) + " " + nameof(SendResetPasswordLink));
                // The email is escaped so characters such as & or + stay inside the query value; a
                // null email is sent as an empty value.
                return await _apiWrapper.GetResultsFromApiWithAuthorizationUsingGet<PrivoNorJsonResult>($"api/LoginApi/ForgotPassword?emailId={Uri.EscapeDataString(email ?? string.Empty)}");
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
            finally
            {
                _loggingManager.Exit(nameof(UserService) + " " + nameof(SendResetPasswordLink));
            }
            return null;
        }

        /// <summary>
        /// Returns the server's Data mapped onto the output model, or null for a blank or
        /// Unauthorized reply, a failed or Data-less reply, or any exception.
        /// </summary>
        public async Task<SendPauseEmailToManagerOutputModel> SendPauseStatusMailToManager(SendPauseOrResumeEmailToManagerInputModel sendPauseOrResumeEmailToManagerInputModel)
        {
            try
            {
                _loggingManager.Enter(nameof(UserService) + " " + nameof(SendPauseStatusMailToManager));
                var result = await _apiWrapper.PostEntityToApi("ActTracker/ActTrackerApi"
                    + "/SendPauseStatusMailToManager", sendPauseOrResumeEmailToManagerInputModel);
                if (!string.IsNullOrEmpty(result))
                {
                    // The wrapper can return the bare text Unauthorized instead of JSON, so it is
                    // matched before parsing and answered with null without logging an error.
                    if (result == "Unauthorized")
                    {
                        return null;
                    }
                    var responseOnPauseMailTriggered = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                    // Used only for the second parse: JSON nulls in Data are skipped, so the
                    // model's properties keep their default values instead of being set to null.
                    JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    };
                    // All three tests must pass; a successful reply without Data yields null just
                    // as a failure does.
                    if (responseOnPauseMailTriggered != null && responseOnPauseMailTriggered.Success && responseOnPauseMailTriggered.Data != null)
                    {
                        // Data is not yet the output type, so it is written back to JSON and read
                        // again as SendPauseEmailToManagerOutputModel.
                        return JsonConvert.DeserializeObject<SendPauseEmailToManagerOutputModel>(JsonConvert.SerializeObject(responseOnPauseMailTriggered.Data), jsonSerializerSettings);
                    }
                }
                return null;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
                return null;
            }
            finally
            {
                _loggingManager.Exit(nameof(UserService) + " " + nameof(SendPauseStatusMailToManager));
            }
        }

        /// <summary>
        /// Returns true only when the server reports Success and its Data converts to true; every
        /// other outcome, including exceptions, gives false.
        /// </summary>
        public async Task<bool> SendResumeStatusMailToManager(SendPauseOrResumeEmailToManagerInputModel sendPauseOrResumeEmailToManagerInputModel)
        {
            try
            {
                _loggingManager.Enter(nameof(UserService) + " " + nameof(SendResumeStatusMailToManager));
                var result = await _apiWrapper.PostEntityToApi("ActTracker/ActTrackerApi"
                    + "/SendResumeStatusMailToManager", sendPauseOrResumeEmailToManagerInputModel);
                // Only null or empty is filtered here, so a whitespace-only reply goes on to the
                // parser; any outcome from there that lacks Success and Data ends as false.
                if (!string.IsNullOrEmpty(result))
                {
                    if (result == "Unauthorized")
                    {
                        // An Unauthorized reply counts as not sent.
                        return false;
                    }
                    var responseOnPauseMailTriggered = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                    if (responseOnPauseMailTriggered != null && responseOnPauseMailTriggered.Success && responseOnPauseMailTriggered.Data!= null)
                    {
                        // Convert.ToBoolean works from Data's runtime value: a boolean or a text
                        // such as True converts, while a value that cannot convert throws and the
                        // catch returns false.
                        return Convert.ToBoolean(responseOnPauseMailTriggered.Data);
                    }
                }
                return false;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
                return false;
            }
            finally
            {
                _loggingManager.Exit(nameof(UserService) + " " + nameof(SendResumeStatusMailToManager));
            }
        }

        /// <summary>
        /// Returns nothing: whether the alert went out, was rejected or was skipped for lack of a
        /// connection is only written to the log.
        /// </summary>
        public async Task SendIdleTimeEmailToManager(SendIdleTimeEmailToManagerInputModel sendIdleTimeEmailToManagerInputModel)
        {

            try
            {
                _loggingManager.Enter(nameof(UserService) + " " + nameof(SendIdleTimeEmailToManager));
                if (_networkCheckingService.CheckForInternetConnection())
                {
                    var result = await _apiWrapper.PostEntityToApi("ActivityTracker/ActivityTrackerApi"
                        + "/SendIdleTimeEmailToManager", sendIdleTimeEmailToManagerInputModel);
                    // Only null is filtered here, unlike the blank check in other methods, so an
                    // empty reply still goes to the parser; a reply that parses to null logs
                    // nothing.
                    if (result != null)
                    {
                        var resultObject = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                        if (resultObject != null && resultObject.Success)
                        {
                            _loggingManager.Info("Idle Mail alert sent to manager successfully");
                        }
                        else if (resultObject != null && resultObject.ApiResponseMessages != null && resultObject.ApiResponseMessages.Count > 0)
                        {
                            // Only the first server message is logged; a failed reply with no
                            // messages leaves no trace beyond Enter and Exit.
                            _loggingManager.Warn($"Idle mail alert was not sent to the manager with the error message {resultObject.ApiResponseMessages.FirstOrDefault()}");
                        }
                    }
                }
                else
                {
                    _loggingManager.Info("Idle Mail alert was not sent due internet failure");
                }
               
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
            finally
            {
                _loggingManager.Exit(nameof(UserService) + " " + nameof(SendIdleTimeEmailToManager));
            }
        }

        /// <summary>
        /// A null companyId interpolates as empty, giving companyId= with no value; a Guid is
        /// written in its default hyphenated form.
        /// </summary>
        public async Task<PrivoNorJsonResult> GetOtpToResetPasswordFromEmailId(string email, Guid? companyId)
        {
            try
            {
                _loggingManager.Enter(nameof(UserService) + " " + nameof(GetOtpToResetPasswordFromEmailId));
                return await _apiWrapper.GetResultsFromApiWithAuthorizationUsingGet<PrivoNorJsonResult>($"api/LoginApi/ForgotPasswordForMobile?emailId={Uri.EscapeDataString(email ?? string.Empty)}&companyId={companyId}");
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
            finally
            {
                _loggingManager.Exit(nameof(UserService) + " " + nameof(GetOtpToResetPasswordFromEmailId));
            }
            return null;
        }
        /// <summary>
        /// Returns the parsed reply, or null for a blank reply or any exception.
        /// </summary>
        public async Task<PrivoNorJsonResult> ResetPassword(UpdatePasswordUiEntity resetPasswordUiEntity)
        {
            try
            {
                _loggingManager.Enter(nameof(UserService) + " " + nameof(ResetPassword));
                var result = await _apiWrapper.PostEntityToApi("api/LoginApi/UpdatePassword", resetPasswordUiEntity);
                if (!string.IsNullOrWhiteSpace(result))
                {
                    var jsonSerializerSettings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    };
                    // Ignoring nulls leaves any property the reply sends as null at the value
                    // PrivoNorJsonResult initializes it to.
                    return JsonConvert.DeserializeObject<PrivoNorJsonResult>(result, jsonSerializerSettings);
                }

            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
            finally
            {
                _loggingManager.Exit(nameof(UserService) + " " + nameof(ResetPassword));
            }
            return null;
        }
        /// <summary>
        /// Tries to link the device to the user up to 16 times (counts 0 through 15), pausing 5
        /// seconds after each pass but the last that has not succeeded, so a failing server holds
        /// the caller about 75 seconds. Only a Success reply ends the loop early.
        /// </summary>
        public async Task AssignDesktopToUser(Guid? userId, Guid? deviceId, Guid? companyId)
        {
            var reTriesCount = 0;
            // Created up front so the finally block can read Success on a pass that threw or got a
            // blank reply; a parsed reply from an earlier pass stays here until a later one
            // replaces it.
            PrivoNorJsonResult resultObject = new PrivoNorJsonResult();
            while (reTriesCount <= 15)
            {
                try
                {
                    _loggingManager.Enter(nameof(UserService) + " " + nameof(AssignDesktopToUser));
                    // With a missing user or device id the pass only logs; nothing can end the
                    // loop early, so the same message repeats on each of the 16 passes.
                    if (userId != null && deviceId != null)
                    {
                        // DeviceToUserModel takes the unwrapped ids, while CompanyId stays
                        // nullable and is posted as given, null included.
                        var result = await _apiWrapper.PostEntityToApi("api/LoginApi/AssignDeviceToUser", new DeviceToUserModel { DeviceId = deviceId.Value, UserId = userId.Value, CompanyId = companyId }).ConfigureAwait(false);
                        if (!string.IsNullOrWhiteSpace(result))
                        {

                            var jsonSerializerSettings = new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            };
                            resultObject = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result, jsonSerializerSettings);
                            if (resultObject.Success)
                            {
                                break;
                            }
                            else
                            {
                                // A reply without Success is logged by its ToString, and the loop
                                // moves on to the next pass after the pause.
                                _loggingManager.Error(resultObject.ToString());
                            }
                        }
                    }
                    else
                    {
                        _loggingManager.Info($@"Tried to assign desktop to empty user. UserId = {userId} and Device Id = {deviceId} so, ignoring..");
                    }
                }
                catch (Exception exception)
                {
                    _loggingManager.Error(exception);
                }
                finally
                {
                    // finally also runs after the break; Success is true there, so no pause is
                    // taken. Task.Delay yields the thread for the 5 seconds, and no pause follows
                    // the last pass.
                    if (!resultObject.Success && reTriesCount < 15)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                    }
                    _loggingManager.Exit(nameof(UserService) + " " + nameof(AssignDesktopToUser));
                    // Counting in finally makes thrown and rejected passes use up attempts too, so
                    // the loop ends after at most 16 passes.
                    reTriesCount++;
                }
            }
        }

        /// <summary>
        /// Same shape as the idle alert: checks the connection, posts to the suspicious-time
        /// endpoint and only logs the outcome.
        /// </summary>
        public async Task SendSuspiciousEmailToManager(SuspiciousAlertInputModel suspiciousAlertInputModel)
        {

            try
            {
                _loggingManager.Enter(nameof(UserService) + " " + nameof(SendSuspiciousEmailToManager));
                // When offline the alert is dropped after an info line; nothing here stores or
                // retries it.
                if (_networkCheckingService.CheckForInternetConnection())
                {
                    var result = await _apiWrapper.PostEntityToApi("ActivityTracker/ActivityTrackerApi"
                                                                                                          + "/SendSuspiciousTimeEmailToManager", suspiciousAlertInputModel);
                    if (result != null)
                    {
                        var resultObject = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                        if (resultObject != null && resultObject.Success)
                        {
                            _loggingManager.Info("Suspicious Mail alert sent to manager successfully");
                        }
                        else if (resultObject != null && resultObject.ApiResponseMessages != null && resultObject.ApiResponseMessages.Count > 0)
                        {
                            _loggingManager.Warn($"Suspicious mail alert was not sent to the manager with the error message {resultObject.ApiResponseMessages.FirstOrDefault()}");
                        }
                    }
                }
                else
                {
                    _loggingManager.Info("Suspicious Mail alert was not sent due internet failure");
                }
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
            finally
            {
                _loggingManager.Exit(nameof(UserService) + " " + nameof(SendSuspiciousEmailToManager));
            }
        }

        /// <summary>
        /// Sends the work-start alert the same way, logging success, the first server message on
        /// failure, or the missing connection.
        /// </summary>
        public async Task SendWorkStartEmailToManager(WorkStartAlertInputModel workStartAlertInputModel)
        {

            try
            {
                _loggingManager.Enter(nameof(UserService) + " " + nameof(SendWorkStartEmailToManager));
                if (_networkCheckingService.CheckForInternetConnection())
                {
                    var result = await _apiWrapper.PostEntityToApi("ActivityTracker/ActivityTrackerApi"
                        + "/SendWorkStartEmailToManager", workStartAlertInputModel);
                    if (result != null)
                    {
                        var resultObject = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                        if (resultObject != null && resultObject.Success)
                        {
                            _loggingManager.Info("Work start Mail alert sent to manager successfully");
                        }
                        else if (resultObject != null && resultObject.ApiResponseMessages != null && resultObject.ApiResponseMessages.Count > 0)
                        {
                            _loggingManager.Warn($"Work start mail alert was not sent to the manager with the error message {resultObject.ApiResponseMessages.FirstOrDefault()}");
                        }
                    }
                }
                else
                {
                    _loggingManager.Info("Work start Mail alert was not sent due internet failure");
                }
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
            finally
            {
                _loggingManager.Exit(nameof(UserService) + " " + nameof(SendWorkStartEmailToManager));
            }
        }

        /// <summary>
        /// Sends the late-start alert like the other alert senders, but under the ActTracker path
        /// rather than ActivityTracker.
        /// </summary>
        public async Task SendLateNotificationAlert(LateStartAlertInputModel lateStartAlertInputModel)
        {

            try
            {
                _loggingManager.Enter(nameof(UserService) + " " + nameof(SendLateNotificationAlert));
                if (_networkCheckingService.CheckForInternetConnection())
                {
                    var result = await _apiWrapper.PostEntityToApi("ActTracker/ActTrackerApi"
                        + "/SendLateAlertMailNotification", lateStartAlertInputModel);
                    if (result != null)
                    {
                        var resultObject = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                        if (resultObject != null && resultObject.Success)
                        {
                            _loggingManager.Info("Late start Mail alert sent to manager successfully");
                        }
                        else if (resultObject != null && resultObject.ApiResponseMessages != null && resultObject.ApiResponseMessages.Count > 0)
                        {
                            _loggingManager.Warn($"Late start mail alert was not sent to the manager with the error message {resultObject.ApiResponseMessages.FirstOrDefault()}");
                        }
                    }
                }
                else
                {
                    _loggingManager.Info("Late start Mail alert was not sent due internet failure");
                }
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
            finally
            {
                _loggingManager.Exit(nameof(UserService) + " " + nameof(SendLateNotificationAlert));
            }
        }

        /// <summary>
        /// Posts through PostEntityToActivityTrackerApi without a connection check and ignores
        /// whatever it returns; an exception is logged and swallowed.
        /// </summary>
        public async Task SendNonProductiveAppUsageAlert(NonProductiveAppUsageAlertModel nonProductiveAppUsageAlertModel)
        {
            try
            {
                // This overload takes the method and class names as separate arguments, unlike the
                // concatenated string used by the earlier methods.
                _loggingManager.Enter("SendNonProductiveAppUsageAlert", "UserService");
                await _apiWrapper.PostEntityToActivityTrackerApi("ActTracker/ActTrackerApi"
                    + "/SendNonProductiveAppUsageAlert", nonProductiveAppUsageAlertModel);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, "SendNonProductiveAppUsageAlert", "UserService");
            }
            finally
            {
                _loggingManager.Exit("SendNonProductiveAppUsageAlert", "UserService");
            }
        }

        /// <summary>
        /// True means the current token may be kept. False comes only from an Unauthorized or
        /// Forbidden reply or from a parsed reply whose Data is null; a blank reply, a reply with
        /// Data, or any exception all give true, so a call that fails to reach the server counts as
        /// healthy.
        /// </summary>
        public async Task<bool> CheckTrackerBearerTokenHealth()
        {

            try
            {
                _loggingManager.Enter("CheckTrackerBearerTokenHealth", "UserService");
                var result = await _apiWrapper.PostEntityToApi("api/LoginApi"
                    + "/TrackerBearerTokenHealthCheck", "CheckTokenHealth").ConfigureAwait(false);
                if (!string.IsNullOrEmpty(result))
                {
                    if (result == "Unauthorized" || result == "Forbidden")
                    {
                        return false;
                    }
                    var responseOnCheck = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                    // A reply of JSON null parses to null, so reading Data throws and the catch
                    // answers true.
                    if (responseOnCheck.Data != null)
                    {
                        _loggingManager.Info("Bearer token found healthy so not trying to replace it");
                        return true;
                    }
                    return false;
                }
                // A blank reply is read as healthy, the same as a reply that carries Data.
                return true;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, "CheckTrackerBearerTokenHealth", "UserService");
                return true;
            }
            finally
            {
                _loggingManager.Exit("CheckTrackerBearerTokenHealth", "UserService");
            }
        }

        /// <summary>
        /// Gives three kinds of answer: the token text from Data, null when Data is null, and an
        /// empty string for a blank reply or any exception, so callers need to treat null and empty
        /// alike as no token.
        /// </summary>
        public async Task<string> GetNewBearerTokenForTracker(TrackerRequestForBearerTokenModel trackerRequestForBearerTokenModel)
        {

            try
            {
                _loggingManager.Enter("GetNewBearerTokenForTracker", "UserService");
                var result = await _apiWrapper.PostEntityToApi("api/LoginApi"
                    + "/GetNewBearerTokenForTracker", trackerRequestForBearerTokenModel).ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(result))
                {
                    var bearerTokenResponse = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                    // When Data holds a JSON string, ToString yields the plain value without
                    // quotes.
                    return bearerTokenResponse.Data == null ? null : bearerTokenResponse.Data.ToString();

                }
                return "";
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, "GetNewBearerTokenForTracker", "UserService");
                return "";
            }
            finally
            {
                _loggingManager.Exit("GetNewBearerTokenForTracker", "UserService");
            }
        }
        /// <summary>
        /// Returns the boolean the server puts in Data; Success is not consulted, and a blank
        /// reply, null Data or any exception gives false.
        /// </summary>
        public async Task<bool> SendActivityActionBehaviourRuleViolatedEmail(ApplicationTimeRestrictionEmailModel applicationTimeRestrictionEmailModel)
        {
            try
            {
                _loggingManager.Enter("SendActivityActionBehaviourRuleViolatedEmail", "UserService");
                var result = await _apiWrapper.PostEntityToApi("ActTracker/ActTrackerApi"
                    + "/SendActivityActionBehaviourRuleViolatedEmail", applicationTimeRestrictionEmailModel).ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(result))
                {
                    var emailSendResult = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                    // The cast needs Data to hold a boolean at runtime; a JSON true or false
                    // arrives as one, while any other type throws InvalidCastException and the
                    // catch returns false.
                    return emailSendResult.Data == null ? false : (bool)emailSendResult.Data;

                }
                return false;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, "SendActivityActionBehaviourRuleViolatedEmail", "UserService");
                return false;
            }
            finally
            {
                _loggingManager.Exit("SendActivityActionBehaviourRuleViolatedEmail", "UserService");
            }
        }

        /// <summary>
        /// Reports whether the server accepted the mail, judged by Success alone; requestTimeout is
        /// passed to the wrapper as given.
        /// </summary>
        public async Task<bool> SendInactivityPowerActionBehaviourRuleViolatedEmail(InactivityPowerActionEmailModel inactivityPowerActionEmailModel, System.TimeSpan? requestTimeout = null)
        {
            try
            {
                _loggingManager.Enter(nameof(SendInactivityPowerActionBehaviourRuleViolatedEmail), nameof(UserService));
                // Awaited without ConfigureAwait(false), unlike most posts here, so the remainder
                // resumes on the caller's synchronization context when one exists.
                var result = await _apiWrapper.PostEntityToApi("ActTracker/ActTrackerApi"
                    + "/SendInactivityPowerActionBehaviourRuleViolatedEmail", inactivityPowerActionEmailModel, requestTimeout);
                if (string.IsNullOrWhiteSpace(result))
                {
                    // OccurrenceId is logged on both the blank and the parsed paths, so each
                    // attempt can be matched to its occurrence in the log.
                    _loggingManager.Info($@"Inactivity power action mail: empty response ({inactivityPowerActionEmailModel.OccurrenceId}).");
                    return false;
                }
                var emailSendResult = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                // A reply that parses to null counts as rejected rather than throwing.
                var accepted = emailSendResult != null && emailSendResult.Success;
                _loggingManager.Info($@"Inactivity power action mail {(accepted ? "accepted" : "rejected")} by server ({inactivityPowerActionEmailModel.OccurrenceId}).");
                return accepted;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(SendInactivityPowerActionBehaviourRuleViolatedEmail), nameof(UserService));
                return false;
            }
            finally
            {
                _loggingManager.Exit(nameof(SendInactivityPowerActionBehaviourRuleViolatedEmail), nameof(UserService));
            }
        }

        /// <summary>
        /// Returns the list the server sends back in Data, or a new empty list when the reply is
        /// blank, unsuccessful or without Data, or when anything throws, so these fallbacks never
        /// hand back null.
        /// </summary>
        public async Task<List<AgentActionsLateInViolationEmailModel>> SendAgentActionsBehaviourRuleViolatedEmail(List<AgentActionsLateInViolationEmailModel> agentActionsLateInViolationEmailModel)
        {
            try
            {
                _loggingManager.Enter(nameof(SendAgentActionsBehaviourRuleViolatedEmail), nameof(UserService));
                var result = await _apiWrapper.PostEntityToApi("ActTracker/ActTrackerApi"
                    + "/SendAgentActionsBehaviourRuleViolatedEmail", agentActionsLateInViolationEmailModel).ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(result))
                {
                    var emailSendResult = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                    if (emailSendResult != null && emailSendResult.Success && emailSendResult.Data != null)
                    {
                        // Data is written back to JSON and read as a typed list; nulls in it are
                        // skipped, so list items keep their default member values.
                        var serializedAgentActionModel = JsonConvert.SerializeObject(emailSendResult.Data);
                        JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        };
                        // A Data payload that is not a list of these models fails to parse, and
                        // the catch turns that into an empty list.
                        return JsonConvert.DeserializeObject<List<AgentActionsLateInViolationEmailModel>>(serializedAgentActionModel, jsonSerializerSettings);
                    }
                }
                return new List<AgentActionsLateInViolationEmailModel>();

            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(SendAgentActionsBehaviourRuleViolatedEmail), nameof(UserService));
                return new List<AgentActionsLateInViolationEmailModel>();
            }
            finally
            {
                _loggingManager.Exit(nameof(SendAgentActionsBehaviourRuleViolatedEmail), nameof(UserService));
            }
        }

        /// <summary>
        /// Same flow as the power action mail above, against the failure endpoint: accepted means
        /// Success in a parsed reply, and a blank reply or an exception gives false.
        /// </summary>
        public async Task<bool> SendInactivityPowerActionFailureEmail(InactivityPowerActionEmailModel inactivityPowerActionEmailModel, System.TimeSpan? requestTimeout = null)
        {
            try
            {
                _loggingManager.Enter(nameof(SendInactivityPowerActionFailureEmail), nameof(UserService));
                var result = await _apiWrapper.PostEntityToApi("ActTracker/ActTrackerApi"
                    + "/SendInactivityPowerActionFailureEmail", inactivityPowerActionEmailModel, requestTimeout);
                if (string.IsNullOrWhiteSpace(result))
                {
                    _loggingManager.Info($@"Inactivity power action failure mail: empty response ({inactivityPowerActionEmailModel.OccurrenceId}).");
                    return false;
                }
                var emailSendResult = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                var accepted = emailSendResult != null && emailSendResult.Success;
                _loggingManager.Info($@"Inactivity power action failure mail {(accepted ? "accepted" : "rejected")} by server ({inactivityPowerActionEmailModel.OccurrenceId}).");
                return accepted;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(SendInactivityPowerActionFailureEmail), nameof(UserService));
                return false;
            }
            finally
            {
                _loggingManager.Exit(nameof(SendInactivityPowerActionFailureEmail), nameof(UserService));
            }
        }
    }
}
