using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Entities;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// Calls the tracker server at the address the settings give (IConfigManager.CydaRelApiUrl).
    /// Every request goes through the agent's rate limiter (RateLimitingHandler) and carries the
    /// signed-in user's bearer token. Replies come back as text: the body of a successful answer,
    /// "Unauthorized" or "Forbidden" for those statuses, null for any other failure status, and
    /// "NetworkNotAvailable" when the server could not be reached. The internet alert is told when
    /// the server's reach changes.
    /// </summary>
    public class ApiWrapper : IApiWrapper
    {
        public const string NetworkNotAvailable = "NetworkNotAvailable";

        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        private readonly IConfigManager _configManager;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ILoggingManager _loggingManager;
        private readonly IApiLogger _apiLogger;
        private readonly HttpClient _httpClient;
        private readonly IInternetViewModel _internetViewModel;

        public ApiWrapper(IConfigManager configManager, IInMemoryDb inMemoryDb, ILoggingManager loggingManager, IApiLogger apiLogger, IApiRateLimiter apiRateLimiter,
            IInternetViewModel internetViewModel)
        {
            _internetViewModel = internetViewModel;
            _configManager = configManager;
            _inMemoryDb = inMemoryDb;
            _loggingManager = loggingManager;
            _apiLogger = apiLogger;
            // The per-call timeout is applied with a cancellation token, so the client's own one
            // never cuts a longer requestTimeout short.
            _httpClient = new HttpClient(new RateLimitingHandler(apiRateLimiter, new HttpClientHandler())) { Timeout = Timeout.InfiniteTimeSpan };
        }

        public Task<string> PostEntityToApi<T>(string apiUrl, T dto, TimeSpan? requestTimeout = null)
        {
            return SendAsync(HttpMethod.Post, apiUrl, dto, requestTimeout ?? DefaultTimeout);
        }

        public Task<string> PostEntityToActivityTrackerApi<T>(string apiUrl, T dto)
        {
            return SendAsync(HttpMethod.Post, apiUrl, dto, DefaultTimeout);
        }

        public async Task<T> GetResultsFromApiWithAuthorizationUsingGet<T>(string serviceUrl)
        {
            var result = await SendAsync<object>(HttpMethod.Get, serviceUrl, null, DefaultTimeout).ConfigureAwait(false);
            // Only a body that is JSON is read; the status words and the network sentinel give
            // the default.
            if (string.IsNullOrWhiteSpace(result) || result == NetworkNotAvailable || result == nameof(HttpStatusCode.Unauthorized) || result == nameof(HttpStatusCode.Forbidden))
            {
                return default;
            }
            return JsonConvert.DeserializeObject<T>(result);
        }

        /// <summary>
        /// The server keeps the clock; serverUtc and localUtc are only logged.
        /// </summary>
        public Task<string> GetUtcTime(DateTime? serverUtc = null, DateTime? localUtc = null)
        {
            _loggingManager.Debug($"Fetching server UTC; last baseline server {serverUtc}, local {localUtc}");
            return SendAsync<object>(HttpMethod.Get, ApiUrls.GetUtcTime, null, DefaultTimeout);
        }

        public Task<string> UploadInfoToServer(DeviceInfoModel deviceInfoDetails)
        {
            return SendAsync(HttpMethod.Post, ApiUrls.UpsertSystemInformationInServer, deviceInfoDetails, DefaultTimeout);
        }

        /// <summary>
        /// The tracker configuration for this device and company, or null when the server did not
        /// hand one out.
        /// </summary>
        public async Task<TrackerConfigFromServerModel> GetConfiguration(string deviceId, Guid? companyId)
        {
            var result = await PostEntityToApi(ApiUrls.GetConfiguration, new { DeviceId = deviceId, CompanyId = companyId }).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(result) || result == NetworkNotAvailable || result == nameof(HttpStatusCode.Unauthorized) || result == nameof(HttpStatusCode.Forbidden))
            {
                _loggingManager.Warn($"No tracker configuration from the server: {result}");
                return null;
            }
            var configurationResult = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
            return configurationResult?.Success == true && configurationResult.Data != null
                ? JsonConvert.DeserializeObject<TrackerConfigFromServerModel>(JsonConvert.SerializeObject(configurationResult.Data))
                : null;
        }

        /// <summary>
        /// Posts a file as a form, with the device and company it comes from.
        /// </summary>
        public Task<string> PostFileToActivityTrackerApi(string apiUrl, string deviceId, Guid? companyId, StreamContent streamContent)
        {
            var form = new MultipartFormDataContent
            {
                { new StringContent(deviceId ?? string.Empty), "deviceId" },
                { new StringContent(companyId?.ToString() ?? string.Empty), "companyId" },
                { streamContent, "file", "file" }
            };
            return SendContentAsync(HttpMethod.Post, apiUrl, form, DefaultTimeout);
        }

        /// <summary>
        /// True when the address answers a GET successfully.
        /// </summary>
        public async Task<bool> CheckBasePathUrlIfWorkingFine(string basePathUrl)
        {
            var result = await SendAsync<object>(HttpMethod.Get, basePathUrl, null, DefaultTimeout).ConfigureAwait(false);
            return result != null && result != NetworkNotAvailable && result != nameof(HttpStatusCode.Unauthorized) && result != nameof(HttpStatusCode.Forbidden);
        }

        public async Task<CorpBasePathsModel> GetBasePathsConfiguration(Guid? companyId)
        {
            var data = await GetDataAsync(string.Format(ApiUrls.GetBasePathsConfiguration, companyId)).ConfigureAwait(false);
            return data == null ? null : JsonConvert.DeserializeObject<CorpBasePathsModel>(JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// The configured server is the corporate one.
        /// </summary>
        public Task<string> PostEntityToCorpActivityTrackerApi<T>(string apiUrl, T dto)
        {
            return PostEntityToApi(apiUrl, dto);
        }

        /// <summary>
        /// The reply is not read.
        /// </summary>
        public Task PostEntityToSignalrApi<T>(string apiUrl, T dto)
        {
            return PostEntityToApi(apiUrl, dto);
        }

        public async Task<string> GetHybridWorkModuleBasePathUrl(Guid? companyId)
        {
            return (await GetDataAsync(string.Format(ApiUrls.GetModuleBasePathUrls, companyId)).ConfigureAwait(false))?.ToString();
        }

        /// <summary>
        /// Posts to the hybrid work module of the user's company, at the configured server when
        /// the module has no address of its own.
        /// </summary>
        public async Task<string> PostEntityToMicroServiceApi<T>(string apiUrl, T dto)
        {
            return await SendAsync(HttpMethod.Post, await MicroServiceUrlAsync(apiUrl).ConfigureAwait(false), dto, DefaultTimeout).ConfigureAwait(false);
        }

        public async Task<WorkModeOutputModel> GetEntityFromMicroServiceApi()
        {
            var data = await GetDataAsync(await MicroServiceUrlAsync(ApiUrls.GetWorkModeConfiguration).ConfigureAwait(false)).ConfigureAwait(false);
            return data == null ? null : JsonConvert.DeserializeObject<WorkModeOutputModel>(JsonConvert.SerializeObject(data));
        }

        private async Task<string> MicroServiceUrlAsync(string apiUrl)
        {
            var basePath = await GetHybridWorkModuleBasePathUrl(_inMemoryDb.UserContextAppEntity?.CompanyId).ConfigureAwait(false);
            return string.IsNullOrWhiteSpace(basePath) ? apiUrl : basePath.TrimEnd('/') + "/" + apiUrl;
        }

        /// <summary>
        /// Data of a successful GET reply, else null.
        /// </summary>
        private async Task<object> GetDataAsync(string serviceUrl)
        {
            var result = await GetResultsFromApiWithAuthorizationUsingGet<PrivoNorJsonResult>(serviceUrl).ConfigureAwait(false);
            return result?.Success == true ? result.Data : null;
        }

        private Task<string> SendAsync<T>(HttpMethod method, string relativeUrl, T dto, TimeSpan timeout)
        {
            var content = method == HttpMethod.Get ? null : new StringContent(JsonConvert.SerializeObject(dto), Encoding.UTF8, "application/json");
            return SendContentAsync(method, relativeUrl, content, timeout);
        }

        /// <summary>
        /// relativeUrl may also be a full address, which replaces the configured one.
        /// </summary>
        private async Task<string> SendContentAsync(HttpMethod method, string relativeUrl, HttpContent content, TimeSpan timeout)
        {
            if (!Uri.TryCreate(_configManager.CydaRelApiUrl, UriKind.Absolute, out var baseUri))
            {
                _loggingManager.Error($"The tracker server address is not set ({_configManager.CydaRelApiUrl}); {relativeUrl} not called.");
                return NetworkNotAvailable;
            }

            // A base address without a trailing slash would lose its last path segment.
            var uri = new Uri(new Uri(baseUri.AbsoluteUri.TrimEnd('/') + "/"), relativeUrl);
            try
            {
                using var request = new HttpRequestMessage(method, uri);
                var bearerToken = _inMemoryDb.UserContextAppEntity?.BearerToken;
                if (!string.IsNullOrWhiteSpace(bearerToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
                }
                request.Content = content;

                using var timeoutSource = new CancellationTokenSource(timeout);
                using var response = await _httpClient.SendAsync(request, timeoutSource.Token).ConfigureAwait(false);
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!_internetViewModel.IsInternetAvailable)
                {
                    _internetViewModel.IsInternetAvailable = true;
                }
                _apiLogger.Log($"{method} {relativeUrl} => {(int)response.StatusCode} {response.ReasonPhrase}");
                if (response.IsSuccessStatusCode)
                {
                    return body;
                }
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                {
                    return response.StatusCode.ToString();
                }
                _loggingManager.Warn($"{method} {relativeUrl} answered {(int)response.StatusCode} {response.ReasonPhrase}: {body}");
                return null;
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is OperationCanceledException)
            {
                _loggingManager.Error($"{method} {relativeUrl}: the server could not be reached", exception);
                _apiLogger.Log($"{method} {relativeUrl} => {NetworkNotAvailable}");
                if (_internetViewModel.IsInternetAvailable)
                {
                    _internetViewModel.IsInternetAvailable = false;
                }
                return NetworkNotAvailable;
            }
        }
    }
}
