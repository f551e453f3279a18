using System.Collections.Generic;
using System.Linq;

namespace EltaNor {

    /// <summary>
    /// Internal Implementation of the SpeedTestServer List Item, as recognised via the Interface for Speedtest
    /// </summary>
    internal class SpeedTestServer : ISpeedTestServer
    {
        /// <summary>
        /// Default Empty Ctor
        /// </summary>
        internal SpeedTestServer() { }

        /// <summary>
        /// Construct the class from the SwaggerGenerated object from the defined server list API method
        /// </summary>
        /// <param name="listItem"></param>
        internal SpeedTestServer(ServerListItem listItem) {
            // Missing fields become 0, empty text or false, so a missing port falls back to the
            // scheme default.
            ServerPort = listItem.ServerHostPort ?? 0;
            ServerName = listItem.ServerName ?? "";
            ServerCountryCode = listItem.ServerCountryCode ?? "";
            ServerDomainName = listItem.ServerHostName ?? "";
            ServerID = listItem.ServerID ?? "";

            //Default value
            IsAvailable = true;
            // New servers start as available with latency -1 until UpdateLatencyData measures
            // them.
            LastLatencyPing = -1;

            ServerSSL = listItem.ServerUseSSL ?? false;
        }

        ///<inheritdoc/>
        public string ServerID { get; set; }

        ///<inheritdoc/>
        public string ServerName { get; set; }

        ///<inheritdoc/>
        public string ServerDomainName { get; set; }

        ///<inheritdoc/>
        public string ServerCountryCode { get; set; }

        ///<inheritdoc/>
        public int ServerPort { get; set; }

        ///<inheritdoc/>
        public bool ServerSSL { get; set; }

        ///<inheritdoc/>
        public int LastLatencyPing { get; set; }

        ///<inheritdoc/>
        public bool IsAvailable { get; set; }

    }
}
