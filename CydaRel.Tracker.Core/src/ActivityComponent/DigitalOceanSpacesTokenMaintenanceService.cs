/*
 * Keeps a per-user DigitalOcean Spaces connection cached in the in-memory database and fetches a
 * new one from the activity tracker API only when the cached entry is absent or incomplete.
 * CheckAndUpdateTheDigitalOceanSpacesToken first asks IsCurrentConnectionMissing, which gives
 * false when the server storage configuration names a save location mode other than
 * "DIGITALOCEAN". Otherwise that check looks at the cached entry's fields. When a fetch is needed,
 * the user context has a company and the user id is non-empty, it posts a search model to the API.
 * It unwraps the JSON result envelope, parses its Data into a connection model and stores it under
 * the user id.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Entities;

namespace CydaRel.Tracker.Core.ActivityComponent
{
    /// <summary>
    /// Class DigitalOceanSpacesTokenMaintenanceService.
    /// </summary>
    /// <seealso cref="IDigitalOceanSpacesTokenMaintenanceService" />
    public class DigitalOceanSpacesTokenMaintenanceService : IDigitalOceanSpacesTokenMaintenanceService
    {
        /// <summary>The logging manager</summary>
        private readonly ILoggingManager _loggingManager;

        /// <summary>The in memory database</summary>
        private readonly IInMemoryDb _inMemoryDb;

        /// <summary>The API wrapper</summary>
        private readonly IApiWrapper _apiWrapper;

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalOceanSpacesTokenMaintenanceService" /> class.
        /// </summary>
        /// <param name="loggingManager">The logging manager.</param>
        /// <param name="inMemoryDb">The in memory database.</param>
        /// <param name="apiWrapper">The API wrapper.</param>
        public DigitalOceanSpacesTokenMaintenanceService(ILoggingManager loggingManager, IInMemoryDb inMemoryDb, IApiWrapper apiWrapper)
        {
            _loggingManager = loggingManager;
            _inMemoryDb = inMemoryDb;
            _apiWrapper = apiWrapper;
        }

        /// <summary>
        /// Checks the and update the digital ocean spaces token.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="isForBackupToken">if set to <c>true</c> [is for backup token].</param>
        public async Task CheckAndUpdateTheDigitalOceanSpacesToken(Guid userId, bool isForBackupToken = false)
        {
            try
            {
                if (IsCurrentConnectionMissing(userId))
                {
                    // Enter is logged only when a fetch is needed, while the finally block logs
                    // Exit on every call, so a call that finds a usable connection logs only the
                    // exit lines.
                    _loggingManager.Enter(nameof(CheckAndUpdateTheDigitalOceanSpacesToken), nameof(DigitalOceanSpacesTokenMaintenanceService));
                    _loggingManager.Info($"Entered {nameof(CheckAndUpdateTheDigitalOceanSpacesToken)}");

                    // CompanyId is nullable and the .Value read below depends on this check; an
                    // empty user id also skips the request, leaving the cache untouched.
                    if (_inMemoryDb.TrackerConfigFromServer.UserContext.CompanyId != null && userId != Guid.Empty)
                    {
                        var azureSasUriSearchInputModel = new AzureSASUriSearchInputModel
                        {
                            UserId = userId,
                            CompanyId = _inMemoryDb.TrackerConfigFromServer.UserContext.CompanyId.Value,
                            RequestingForBackupSas = isForBackupToken
                        };
                        _loggingManager.Info($"Sending API call for GetAzureSasUri from DigitalOcean Spaces with {azureSasUriSearchInputModel}");
                        // ConfigureAwait(false) lets the rest of the method resume on any thread,
                        // since nothing after this point needs the caller's context.
                        var result = await _apiWrapper.PostEntityToActivityTrackerApi("ActTracker/ActTrackerApi/GetAzureSASUri", azureSasUriSearchInputModel).ConfigureAwait(false);
                        if (result != null)
                        {
                            _loggingManager.Debug("Got response from GetAzureSasUri from DigitalOcean Spaces and now Deserialize the result");
                            var convertIntoResult = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result);
                            _loggingManager.Info($"Got response from GetAzureSasUri api {convertIntoResult}");
                            // A reply with Success false or with null Data leaves the cache as it
                            // was and logs nothing beyond the response line above.
                            if (convertIntoResult.Success && convertIntoResult.Data != null)
                            {
                                // The connection model is parsed a second time from the text of
                                // Data, because the envelope holds the payload as an untyped
                                // value.
                                var digitalOceanSpacesConnection = JsonConvert.DeserializeObject<DigitalOceanSpacesConnectionModel>(convertIntoResult.Data.ToString());

                                // An existing key is overwritten through the indexer, and the
                                // early return skips TryAdd; the finally block still runs.
                                if (_inMemoryDb.DigitalOceanSpacesConnection.ContainsKey(azureSasUriSearchInputModel.UserId))
                                {
                                    _inMemoryDb.DigitalOceanSpacesConnection[azureSasUriSearchInputModel.UserId] = digitalOceanSpacesConnection;
                                    return;
                                }
                                // If an entry for this user appeared since the ContainsKey check,
                                // TryAdd leaves that entry in place and the fetched value is
                                // dropped.
                                _inMemoryDb.DigitalOceanSpacesConnection.TryAdd(azureSasUriSearchInputModel.UserId, digitalOceanSpacesConnection);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures from the API call or from parsing are logged and not rethrown, so the
                // caller sees a completed task and the cache keeps its old value.
                _loggingManager.Error($"Error at {nameof(CheckAndUpdateTheDigitalOceanSpacesToken)}", exception);
            }
            finally
            {
                _loggingManager.Info($"Exited {nameof(CheckAndUpdateTheDigitalOceanSpacesToken)}");
                _loggingManager.Exit(nameof(CheckAndUpdateTheDigitalOceanSpacesToken), nameof(DigitalOceanSpacesTokenMaintenanceService));
            }
        }

        /// <summary>
        /// Determines whether [is current connection missing] [the specified user identifier].
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns><c>true</c> if [is current connection missing] [the specified user identifier]; otherwise, <c>false</c>.</returns>
        private bool IsCurrentConnectionMissing(Guid userId)
        {
            try
            {
                // A null configuration or an empty mode is treated like "DIGITALOCEAN" and falls
                // through to the cache check; a mode such as "AZURE" returns false at once.
                var storageConfiguration = _inMemoryDb.TrackerConfigFromServer.StorageConfiguration;
                //We need to check DigitalOcean connection only If SaveLocationMode is DIGITALOCEAN
                if (storageConfiguration != null && !string.IsNullOrEmpty(storageConfiguration.SaveLocationMode) && storageConfiguration.SaveLocationMode != "DIGITALOCEAN") 
                {
                    return false;
                }

                if (_inMemoryDb.DigitalOceanSpacesConnection == null || !_inMemoryDb.DigitalOceanSpacesConnection.ContainsKey(userId))
                {
                    return true;
                }

                var digitalOceanSpacesConnection = _inMemoryDb.DigitalOceanSpacesConnection[userId];
                // Any one empty field counts as missing, so an entry with a bucket name but no
                // secret key still triggers a refetch.
                if (digitalOceanSpacesConnection == null || digitalOceanSpacesConnection.Credential == null || string.IsNullOrEmpty(digitalOceanSpacesConnection.BucketName)
                    || string.IsNullOrEmpty(digitalOceanSpacesConnection.ServiceUrl) || string.IsNullOrEmpty(digitalOceanSpacesConnection.Credential.AccessKeyId)
                    || string.IsNullOrEmpty(digitalOceanSpacesConnection.Credential.SecretAccessKey))
                {
                    return true;
                }
            }
            catch (Exception exception)
            {
                _loggingManager.Error($"Error at {nameof(IsCurrentConnectionMissing)}", exception);
            }

            // Reached when the entry is complete or when the checks above threw, so an error here
            // never triggers a fetch.
            return false;
        }
    }
}
