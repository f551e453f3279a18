using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Core.ServerComponent.Ett
{
    /// <summary>
    /// SignalR client of the server hub (ApiUrls.SignalrStatusUrl) that keeps the task timer in
    /// step across the user's devices. It signs in with the user's bearer token, connecting on the
    /// first broadcast and again when the token changes; the hub relays each sync to the user's
    /// other connections.
    /// </summary>
    public class EttTimerHubClient : IEttTimerHubClient
    {
        private readonly ILoggingManager _loggingManager;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IConfigManager _configManager;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly SemaphoreSlim _connectLock = new SemaphoreSlim(1, 1);
        private HubConnection _connection;
        private string _connectionToken;

        public EttTimerHubClient(ILoggingManager loggingManager, IInMemoryDb inMemoryDb, IConfigManager configManager,
            IApplicationDateTimeService applicationDateTimeService)
        {
            _loggingManager = loggingManager;
            _inMemoryDb = inMemoryDb;
            _configManager = configManager;
            _applicationDateTimeService = applicationDateTimeService;
        }

        public async Task BroadcastTimerSyncAsync()
        {
            try
            {
                var connection = await EnsureConnectedAsync().ConfigureAwait(false);
                if (connection == null)
                {
                    return;
                }
                var session = ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
                await connection.InvokeAsync("BroadcastTimerSync", new
                {
                    _inMemoryDb.UserContextAppEntity?.UserId,
                    session?.SessionId,
                    session?.TaskId,
                    session?.ProjectId,
                    session?.ActivityTypeId,
                    State = session?.State.ToString(),
                    session?.StartedUtc,
                    session?.PausedAtUtc,
                    TotalPausedSeconds = (long?)session?.TotalPausedDuration.TotalSeconds,
                    SentUtc = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime
                }).ConfigureAwait(false);
                _loggingManager.Info($"Timer sync broadcast for session {session?.SessionId}");
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(BroadcastTimerSyncAsync), nameof(EttTimerHubClient));
            }
        }

        private async Task<HubConnection> EnsureConnectedAsync()
        {
            var token = _inMemoryDb.UserContextAppEntity?.BearerToken;
            if (string.IsNullOrWhiteSpace(token) || !Uri.TryCreate(_configManager.CydaRelApiUrl, UriKind.Absolute, out var baseUri))
            {
                _loggingManager.Info("Timer hub not connected: not signed in or no server address.");
                return null;
            }

            await _connectLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_connection != null && _connectionToken != token)
                {
                    await _connection.DisposeAsync().ConfigureAwait(false);
                    _connection = null;
                }
                if (_connection == null)
                {
                    _connectionToken = token;
                    _connection = new HubConnectionBuilder()
                        .WithUrl(new Uri(new Uri(baseUri.AbsoluteUri.TrimEnd('/') + "/"), ApiUrls.SignalrStatusUrl), options => options.AccessTokenProvider = () => Task.FromResult(token))
                        .WithAutomaticReconnect()
                        .Build();
                    _connection.On<object>("TimerSync", timerSync => _loggingManager.Info($"Timer sync from another device: {timerSync}"));
                }
                if (_connection.State == HubConnectionState.Disconnected)
                {
                    await _connection.StartAsync().ConfigureAwait(false);
                }
                return _connection;
            }
            finally
            {
                _connectLock.Release();
            }
        }
    }
}
