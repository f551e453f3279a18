/*
 * Holds the tracker agent's server endpoints as compile-time string constants, loosely grouped by
 * service. Entries containing {0} or {1} are composite format templates, and their placeholders
 * must be filled in order, for example with string.Format, before use. The other entries are used
 * as they stand. Because they are const, the values are copied into every calling assembly at
 * compile time, so changing a path means rebuilding those callers too.
 */
namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// Most entries are relative paths; only WorldTimeApi and CydaRelMarketingSiteUrl are full
    /// addresses. Passing a full address as the relative part of a System.Uri keeps it whole and
    /// ignores the base.
    /// </summary>
    public class ApiUrls
    {

        /// <summary>
        /// {0} takes the email address and is placed into the query string as given, so a value
        /// containing characters such as + or &amp; must be URL-escaped before formatting or the
        /// server will read a different value.
        /// </summary>
        public const string SendResetPasswordLink = "api/LoginApi/ForgotPassword?emailId={0}";
        //To get UTC Server Time
        public const string GetUtcTime = "ActTracker/ActTrackerApi/GetUtcTime";
        //To get World time
        public const string WorldTimeApi = "https://worldtimeapi.org/api/timezone/UTC";
        /// <summary>
        /// Takes two arguments in order: {0} is the email address and {1} is the company id.
        /// Formatting it with only one argument throws a FormatException.
        /// </summary>
        public const string ForgotPasswordOtpForMobile = "api/LoginApi/ForgotPasswordForMobile?emailId={0}&companyId={1}";
        public const string SendPauseStatusMailToManager = "ActTracker/ActTrackerApi/SendPauseStatusMailToManager";
        public const string SendResumeStatusMailToManager = "ActTracker/ActTrackerApi/SendResumeStatusMailToManager";
        /// <summary>
        /// From this entry through SendWorkStartEmailToManager the prefix is
        /// ActivityTracker/ActivityTrackerApi, not the ActTracker/ActTrackerApi prefix used by the
        /// entries around them, so copying a neighbour's prefix would change the request path.
        /// </summary>
        public const string SendIdleTimeEmailToManager = "ActivityTracker/ActivityTrackerApi/SendIdleTimeEmailToManager";
        public const string SendSuspiciousEmailToManager = "ActivityTracker/ActivityTrackerApi/SendSuspiciousEmailToManager";
        public const string SendSuspiciousTimeEmailToManager = "ActivityTracker/ActivityTrackerApi/SendSuspiciousTimeEmailToManager";
        public const string SendWorkStartEmailToManager = "ActivityTracker/ActivityTrackerApi/SendWorkStartEmailToManager";
        /// <summary>
        /// The constant's name says Publish, but the request goes to the
        /// UpsertTrackedActivitiesFromAgent action.
        /// </summary>
        public const string PublishTrackedActivitiesApi = "ActivityTracker/ActivityTrackerApi/UpsertTrackedActivitiesFromAgent";
        public const string UpsertSystemInformationInServer = "ActTracker/ActTrackerApi/UpsertSystemInformationInServer";

        #region API DATABAE ADMIN URLS

        //Common Command SAAS and On premises
        public const string AuthoriseUserFromEncryptedKey = "api/LoginApi/AuthoriseUserFromEncryptedKey";
        public const string CreateAutoUserAccount = "User/UsersApi/CreateAutoUserAccount";
        public const string ResetPassword = "api/LoginApi/UpdatePassword";
        public const string GetConfiguration = "ActTracker/ActTrackerApi/GetTrackerConfigurationForAgent";
        public const string CydaRelMarketingSiteUrl = "https://marketing-site.example/";
        /// <summary>
        /// {0} is the company id, sent as the companyId query parameter. Unlike the login entries,
        /// this path starts directly with a controller segment and has no api/ prefix.
        /// </summary>
        public const string GetBasePathsConfiguration = "CompanyApiController/GetMasterDataConfiguration?companyId={0}";
        public const string AuthoriseUserFromAgentAndAutoAssignDesktop = "api/LoginApi/AuthoriseUserFromAgentAndAutoAssignDesktop";
        public const string AuthoriseUserForACompanyFromAgentAndAutoAssignDesktop = "api/LoginApi/AuthoriseUserForACompanyFromAgentAndAutoAssignDesktop";
        public const string AssignDeviceToUser = "api/LoginApi/AssignDeviceToUser";

        //Saas Command
        public const string UploadTest = "FileStore/FileStoreApi/UploadTest";

        //On Premises Commands.
        public const string DownloadTest = "FileStore/FileStoreApi/DownloadTest";

        public const string SendLateAlertMailNotification = "ActTracker/ActTrackerApi/SendLateAlertMailNotification";
        public const string SendNonProductiveAppUsageAlert = "ActTracker/ActTrackerApi/SendNonProductiveAppUsageAlert";
        public const string GetApplicationDetailsByName = "ActTracker/ActTrackerApi/GetApplicationDetailsByName";
        public const string GetTrackerSyncResponseValues = "ActTracker/ActTrackerApi/GetTrackerSyncResponseValues";
        public const string GetAzureSasUri = "ActTracker/ActTrackerApi/GetAzureSASUri";
        public const string GetUnProductiveAndIdleConfiguredApps = "ActTracker/ActTrackerApi/GetUnProductiveAndIdleConfiguredApps";
        /// <summary>
        /// Unlike its neighbours, this is a two-segment path with no controller-and-action pair.
        /// </summary>
        public const string SignalrStatusUrl = "activity/realtimestatus";
        public const string CheckTrackerBearerTokenHealth = "api/LoginApi/TrackerBearerTokenHealthCheck";
        public const string GetNewBearerTokenForTracker = "api/LoginApi/GetNewBearerTokenForTracker";
        public const string SendActivityActionBehaviourRuleViolatedEmail = "ActTracker/ActTrackerApi/SendActivityActionBehaviourRuleViolatedEmail";
        public const string WorkTimeMatrixAction = "ActTracker/ActTrackerApi/WorkTimeMatrixAction";
        public const string SendAgentActionsBehaviourRuleViolatedEmail = "ActTracker/ActTrackerApi/SendAgentActionsBehaviourRuleViolatedEmail";
        public const string SendInactivityPowerActionBehaviourRuleViolatedEmail = "ActTracker/ActTrackerApi/SendInactivityPowerActionBehaviourRuleViolatedEmail";
        public const string SendInactivityPowerActionFailureEmail = "ActTracker/ActTrackerApi/SendInactivityPowerActionFailureEmail";

        #endregion

        /// <summary>
        /// {0} fills a query parameter spelled CompanyId, while GetBasePathsConfiguration names its
        /// parameter companyId. Each template keeps its own spelling.
        /// </summary>
        public const string GetModuleBasePathUrls = "CorpdbApiController/GetCompanyBasePathsBasedOnCompanyId?CompanyId={0}";
        /// <summary>
        /// The HybridWork paths contain the TrackerApi segment twice. The repetition is part of the
        /// request path, so removing it would target a different route.
        /// </summary>
        public const string UpsertUserWorkModeStatus = "HybridWork/TrackerApi/TrackerApi/UpsertUserWorkModeStatus";
        public const string GetWorkModeConfiguration = "HybridWork/TrackerApi/TrackerApi/GetWorkModeAndHybridTypeForTracker";

        public const string GetPatternConfiguration = "ActTracker/ActTrackerApi/GetPatternConfiguration";
    }
}
