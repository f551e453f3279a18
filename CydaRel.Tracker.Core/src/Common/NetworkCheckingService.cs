using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Interfaces;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// Tells whether the tracker server can be reached: a connection to the host and port of the
    /// configured server address opens within a few seconds.
    /// </summary>
    public class NetworkCheckingService : INetworkCheckingService
    {
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(3);

        private readonly IConfigManager _configManager;
        private readonly ILoggingManager _loggingManager;

        public NetworkCheckingService(IConfigManager configManager, ILoggingManager loggingManager)
        {
            _configManager = configManager;
            _loggingManager = loggingManager;
        }

        public void Initialize()
        {
            NetworkChange.NetworkAvailabilityChanged += (_, args) =>
                _loggingManager.Info($"Network availability changed: {(args.IsAvailable ? "available" : "not available")}");
        }

        public bool CheckForInternetConnection()
        {
            if (!Uri.TryCreate(_configManager.CydaRelApiUrl, UriKind.Absolute, out var serverUri))
            {
                return false;
            }

            try
            {
                using var client = new TcpClient();
                return client.ConnectAsync(serverUri.Host, serverUri.Port).Wait(ConnectTimeout) && client.Connected;
            }
            catch (Exception exception)
            {
                _loggingManager.Info($"Tracker server {serverUri.Authority} not reachable: {exception.GetBaseException().Message}");
                return false;
            }
        }
    }
}
