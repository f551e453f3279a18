using System;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;

namespace CydaRel.Tracker.Core.Common.Interfaces;

/// <summary>
/// The client's calls to the tracker server. Replies come back as the response text; the
/// wrapper answers "NetworkNotAvailable" when it could not reach the server.
/// </summary>
public interface IApiWrapper
{
    /// <summary>
    /// Posts dto as JSON to apiUrl, relative to the server's base address. requestTimeout
    /// replaces the client's default timeout for this one call.
    /// </summary>
    Task<string> PostEntityToApi<T>(string apiUrl, T dto, TimeSpan? requestTimeout = null);

    /// <summary>
    /// Posts dto as JSON to apiUrl on the activity tracker API.
    /// </summary>
    Task<string> PostEntityToActivityTrackerApi<T>(string apiUrl, T dto);

    /// <summary>
    /// Sends an authorized GET to serviceUrl and reads the reply as T.
    /// </summary>
    Task<T> GetResultsFromApiWithAuthorizationUsingGet<T>(string serviceUrl);

    /// <summary>
    /// Asks the server for its UTC time; serverUtc and localUtc are the last baseline the
    /// caller holds.
    /// </summary>
    Task<string> GetUtcTime(DateTime? serverUtc = null, DateTime? localUtc = null);

    /// <summary>
    /// Registers this device and its details with the server.
    /// </summary>
    Task<string> UploadInfoToServer(DeviceInfoModel deviceInfoDetails);

    /// <summary>
    /// The tracker configuration for this device and company; null when the server gave none.
    /// </summary>
    Task<TrackerConfigFromServerModel> GetConfiguration(string deviceId, Guid? companyId);
}
