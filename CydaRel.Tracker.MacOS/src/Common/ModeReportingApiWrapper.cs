using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.MacOS.Common
{
    /// <summary>
    /// Wraps the tracker's API client and, once agent registration has been sent, reports whether
    /// the tracker runs in silent or interactive mode to the site backend. The report keeps going in
    /// the background until the site stores the mode or rejects the request: 12 attempts five
    /// minutes apart and hourly after that.
    /// </summary>
    public class ModeReportingApiWrapper : IApiWrapper
    {
        public const string SilentMode = "Silent";
        public const string InteractiveMode = "Interactive";

        private const string ApiUrl = "api/Computers/UpsertDeviceAgentMode";

        private static readonly TimeSpan RetryDelay = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan SlowRetryDelay = TimeSpan.FromHours(1);
        private const int FastAttempts = 12;
        /// <summary>
        /// One shared client for all attempts. The one-minute timeout keeps a stalled post from
        /// holding up the retry schedule.
        /// </summary>
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(1) };

        private readonly ApiWrapper _inner;
        private readonly ISilentModeHelper _silentModeHelper;
        private readonly ILoggingManager _loggingManager;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IConfigManager _configManager;

        // Set once the background report has been started, so only one report runs per process.
        private int _reporting;

        // The company and device the last registration sent, used by the report before the
        // stored user and device contexts.
        private volatile PushedDevice _pushedDevice;

        public ModeReportingApiWrapper(ApiWrapper inner, ISilentModeHelper silentModeHelper,
            ILoggingManager loggingManager, IInMemoryDb inMemoryDb, IConfigManager configManager)
        {
            _inner = inner;
            _silentModeHelper = silentModeHelper;
            _loggingManager = loggingManager;
            _inMemoryDb = inMemoryDb;
            _configManager = configManager;
        }

        public async Task<string> UploadInfoToServer(DeviceInfoModel deviceInfoDetails)
        {
            // The inner upload runs first; if it throws, the exception reaches the caller and
            // neither the pushed device nor the report is touched. Its response is not inspected.
            var response = await _inner.UploadInfoToServer(deviceInfoDetails).ConfigureAwait(false);

            // Only a non-empty company id together with a non-blank device id replaces the stored
            // pair, so a partial registration keeps the earlier one.
            if (deviceInfoDetails?.CompanyId is { } companyId && companyId != Guid.Empty
                && !string.IsNullOrWhiteSpace(deviceInfoDetails.DeviceId))
            {
                _pushedDevice = new PushedDevice(companyId, deviceInfoDetails.DeviceId);
            }

            // Only the first registration in the process starts the report; later ones just
            // refresh _pushedDevice, which the running loop picks up at its next attempt. The flag
            // is never cleared, so once the loop has ended no later registration reports again.
            if (Interlocked.CompareExchange(ref _reporting, 1, 0) == 0)
            {
                // Not awaited, so registration returns at once. Send failures are caught inside
                // the loop and only logged.
                _ = Task.Run(ReportModeAsync);
            }

            return response;
        }

        private async Task ReportModeAsync()
        {
            var attempt = 1;
            // Only "Stored" or "InvalidRequest" ends the loop. A null (nothing sent), "Failed" or
            // any other answer is retried without limit.
            while (true)
            {
                if (attempt > 1)
                {
                    // Attempt 1 goes at once, attempts 2 to 12 wait five minutes each, so attempt
                    // 12 starts about 55 minutes in; from attempt 13 the wait is an hour.
                    await Task.Delay(attempt <= FastAttempts ? RetryDelay : SlowRetryDelay)
                        .ConfigureAwait(false);
                }

                try
                {
                    var outcome = await SendModeAsync(attempt).ConfigureAwait(false);

                    // "Stored" is the site saying it holds the mode; "InvalidRequest" is the site
                    // turning the call down, which asking again does not change.
                    if (outcome is "Stored" or "InvalidRequest")
                    {
                        break;
                    }
                }
                catch (Exception exception)
                {
                    _loggingManager.Error($"[TrackerMode] attempt {attempt}: send failed", exception);
                }

                attempt++;
            }
        }

        // Builds and posts the report once, from whatever is known at this moment. Returns the
        // site's answer, "Failed" when the answer could not be read, or null when nothing was sent
        // for lack of a site url, device or company id. The caller decides whether to try again.
        private async Task<string> SendModeAsync(int attempt)
        {
            // Read the volatile field once, so company and device come from the same registration.
            // Without it, each id falls back on its own stored context.
            var pushedDevice = _pushedDevice;
            var companyId = pushedDevice?.CompanyId ?? _inMemoryDb.UserContextAppEntity?.CompanyId;
            var deviceId = pushedDevice?.DeviceId ?? _inMemoryDb.DeviceContextAppEntity?.DeviceId;

            if (companyId is not { } company || company == Guid.Empty || string.IsNullOrWhiteSpace(deviceId))
            {
                _loggingManager.Error(
                    $"[TrackerMode] attempt {attempt}: not sent, no company id ({companyId}) or device id ({deviceId})");
                return null;
            }

            var siteUrl = await SiteBackendUrlAsync(company).ConfigureAwait(false);
            if (siteUrl == null)
            {
                _loggingManager.Error(
                    $"[TrackerMode] attempt {attempt}: not sent, no site backend URL (user context has " +
                    $"'{_inMemoryDb.UserContextAppEntity?.BackendBasePath}', corp {_configManager.CydaRelApiUrl} returned none)");
                return null;
            }

            // Read on every attempt, so a mode change between attempts is what gets sent.
            var isSilent = _silentModeHelper.IsTheApplicationRunningInSilentMode(false);
            var modeLabel = isSilent ? SilentMode : InteractiveMode;
            var json = BuildBody(company, deviceId, isSilent);
            var url = siteUrl + "/" + ApiUrl;
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            // The status code is only logged; the outcome comes from the body alone. A timeout
            // throws and is caught by the loop.
            using var response = await Http.PostAsync(url, content).ConfigureAwait(false);
            var responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // A body that does not read as a successful answer counts as "Failed" and is retried.
            var outcome = Result(responseText) ?? "Failed";

            if (outcome == "Stored")
            {
                _loggingManager.Info($"[TrackerMode] attempt {attempt}: site stored {modeLabel} for device {deviceId}, company {company} ({url})");
            }
            else
            {
                _loggingManager.Error(
                    $"[TrackerMode] attempt {attempt}: site did not store {modeLabel} for device {deviceId}, " +
                    $"company {company}: {url} HTTP {(int)response.StatusCode}: {Shorten(responseText)}");
            }

            return outcome;
        }

        // The backend base address to send the mode report to: the user context's backend base
        // path, otherwise the one the base paths configuration returns. The corporate API address
        // is never used.
        private async Task<string> SiteBackendUrlAsync(Guid companyId)
        {
            // Read again on every attempt, so a backend path stored after a failed attempt is used
            // next time.
            var fromUserContext = UsableBackend(_inMemoryDb.UserContextAppEntity?.BackendBasePath);
            if (fromUserContext != null)
            {
                return fromUserContext;
            }

            var basePaths = await _inner.GetBasePathsConfiguration(companyId).ConfigureAwait(false);
            return UsableBackend(basePaths?.BackendBasePath);
        }

        private string UsableBackend(string url)
        {
            // Trailing slashes are removed so the join in SendModeAsync produces a single "/". The
            // corporate address is compared in the same trimmed form and without regard to case.
            var normalized = url?.Trim().TrimEnd('/') ?? string.Empty;
            var usable = Uri.TryCreate(normalized, UriKind.Absolute, out var uri)
                         && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                         && !string.Equals(normalized, _configManager.CydaRelApiUrl?.Trim().TrimEnd('/'),
                             StringComparison.OrdinalIgnoreCase);
            return usable ? normalized : null;
        }

        private static string Shorten(string text) => string.IsNullOrEmpty(text) ? "(empty)" :
            (text.Length > 300 ? text[..300] + "..." : text);

        /// <summary>
        /// The mode is sent twice: as the label in deviceMode and as the isSilentMode flag.
        /// </summary>
        public static string BuildBody(Guid companyId, string deviceId, bool isSilentMode) =>
            JsonConvert.SerializeObject(new
            {
                companyId,
                deviceId,
                deviceMode = isSilentMode ? SilentMode : InteractiveMode,
                isSilentMode = isSilentMode
            });

        // Returns Data of an answer that reads as {"Success":true,"Data":"..."}; anything else
        // counts as not recorded.
        private static string Result(string response)
        {
            try
            {
                var json = string.IsNullOrWhiteSpace(response) ? null : JObject.Parse(response);
                // JObject.Parse throws on a body that is not a JSON object, such as an array; that
                // case also returns null.
                return json?.GetValue("Success", StringComparison.OrdinalIgnoreCase)?.Value<bool>() == true
                    ? json.GetValue("Data", StringComparison.OrdinalIgnoreCase)?.ToString()
                    : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The company and device a registration resolved, for the retries to carry on with.</summary>
        private sealed record PushedDevice(Guid CompanyId, string DeviceId);

        /// <summary>
        /// The remaining members pass through unchanged. Only UploadInfoToServer adds behaviour.
        /// </summary>
        public Task<string> PostEntityToApi<T>(string apiUrl, T dto, TimeSpan? requestTimeout = null) => _inner.PostEntityToApi(apiUrl, dto, requestTimeout);
        public Task<T> GetResultsFromApiWithAuthorizationUsingGet<T>(string serviceUrl) => _inner.GetResultsFromApiWithAuthorizationUsingGet<T>(serviceUrl);
        public Task<string> PostEntityToActivityTrackerApi<T>(string apiUrl, T dto) => _inner.PostEntityToActivityTrackerApi(apiUrl, dto);
        public Task<string> GetUtcTime(DateTime? serverUtc = null, DateTime? localUtc = null) => _inner.GetUtcTime(serverUtc, localUtc);
        public Task<TrackerConfigFromServerModel> GetConfiguration(string deviceId, Guid? companyId) => _inner.GetConfiguration(deviceId, companyId);
        public Task<string> PostFileToActivityTrackerApi(string apiUrl, string deviceId, Guid? companyId, StreamContent streamContent) => _inner.PostFileToActivityTrackerApi(apiUrl, deviceId, companyId, streamContent);
        public Task<bool> CheckBasePathUrlIfWorkingFine(string basePathUrl) => _inner.CheckBasePathUrlIfWorkingFine(basePathUrl);
        public Task<CorpBasePathsModel> GetBasePathsConfiguration(Guid? companyId) => _inner.GetBasePathsConfiguration(companyId);
        public Task<string> PostEntityToCorpActivityTrackerApi<T>(string apiUrl, T dto) => _inner.PostEntityToCorpActivityTrackerApi(apiUrl, dto);
        public Task PostEntityToSignalrApi<T>(string apiUrl, T dto) => _inner.PostEntityToSignalrApi(apiUrl, dto);
        public Task<string> GetHybridWorkModuleBasePathUrl(Guid? companyId) => _inner.GetHybridWorkModuleBasePathUrl(companyId);
        public Task<string> PostEntityToMicroServiceApi<T>(string apiUrl, T dto) => _inner.PostEntityToMicroServiceApi(apiUrl, dto);
        public Task<WorkModeOutputModel> GetEntityFromMicroServiceApi() => _inner.GetEntityFromMicroServiceApi();
    }
}
