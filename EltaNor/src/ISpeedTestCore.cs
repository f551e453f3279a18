using System.Collections.Generic;

namespace EltaNor {

    /// <summary>
    /// Interface to Speedtest
    /// These are the public-facing operations available for the SpeedTest InterfaceCore
    /// These should be sufficient to test any service
    /// </summary>
    public interface ISpeedTestCore {

        /// <summary>
        /// The ServerList - Everything Servertest has decided to collect and say about servers
        /// </summary>
        IEnumerable<ISpeedTestServer> ServerList { get; }

        /// <summary>
        /// Returns the target Server from the UID ID attribute defined in the ISpeedTestServer interface
        /// </summary>
        /// <param name="ServerID"></param>
        /// <returns>Target Server</returns>
        ISpeedTestServer GetServerByID(string ServerID);

        /// <summary>
        /// Refresh the Server list internally tracked
        /// This is totally disconnected for the update latency method
        /// </summary>
        /// <returns>Success</returns>
        bool RefreshServerList();

        /// <summary>
        /// Iterate your own server list, testing for latency to each target
        /// Updates the internal PING and availability of each server
        /// </summary>
        /// <returns>Always 0</returns>
        int UpdateLatencyData();

        /// <summary>
        /// Returns the peformance latency and availability for faster Upload/Download Tests
        /// </summary>
        /// <returns> Best ISpeedTestServer</returns>
        ISpeedTestServer GetBestServerForTesting();

        /// <summary>
        /// Entry Point to a Download Speed Test
        /// </summary>
        /// <param name="server"></param>
        /// <returns>Speed in Bits per Second</returns>
        double CalcDownloadSpeed(ISpeedTestServer server);

        /// <summary>
        /// Execute an Upload Test Vs the Target Server
        /// </summary>
        /// <param name="server"></param>
        /// <returns>Speed in Bits Per Second</returns>
        double CalcUploadSpeed(ISpeedTestServer server);

        /// <summary>
        /// Provide an Instance of the ISpeedTestLogger for Dependancy Injection
        /// </summary>
        /// <param name="logger"></param>
        void SetLogger(ISpeedTestLogger logger);

        /// <summary>
        /// An Internal Serverside Helper to convert Speed in BPS to A human readable string KBs MBs  or GBs
        /// </summary>
        /// <param name="BitsPerSecondValue"></param>
        /// <returns>Mbs etc</returns>
        string BitsPerSecondDisplayStr(double BitsPerSecondValue);
    }

    /// <summary>
    /// Interface to Logging for the SpeedTestCore
    /// Needs to be called explicitly when creating an InterfaceCore instance
    /// </summary>
    public interface ISpeedTestLogger {
        /// <summary>
        /// Log a message at the informational level
        /// </summary>
        /// <param name="message"></param>
        void Info(string message);

        /// <summary>
        /// Log a message at the warning level
        /// </summary>
        /// <param name="message"></param>
        void Warn(string message);

        /// <summary>
        /// Log a message at the error level
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception">Exception passed in can be NULL</param>
        void Error(string message, System.Exception exception);

        /// <summary>
        /// Log a message at the debug level
        /// </summary>
        /// <param name="message"></param>
        void Debug(string message);
    }

    /// <summary>
    /// The Servers reported back to you from the Server List API query
    /// May contain more than you sent/cared about, each server entry will inform you which SpeedTest server
    /// exists and is configured correctly 
    /// </summary>
    public interface ISpeedTestServer {

        /// <summary>
        /// Server UID provided by servertest config
        /// </summary>
        string ServerID { get; }

        /// <summary>
        /// ServerName provided by servertest config
        /// </summary>
        string ServerName { get; }

        /// <summary>
        /// Server DomainName (Can be IPv4 or IPv6)
        /// </summary>
        string ServerDomainName { get; }

        /// <summary>
        /// 2 letter server country code provided by servertest config
        /// </summary>
        string ServerCountryCode { get; }

        /// <summary>
        /// Port address supplied by SpeedTest
        /// 0 or negative means call the default port, not defined by this API
        /// </summary>
        int ServerPort { get; }

        /// <summary>
        /// True/False
        /// Selects https instead of http when calling the server
        /// </summary>
        bool ServerSSL { get; }

        /// <summary>
        /// -1 if unset or unavailable
        /// Internally, server test responses are limited to 4 letters
        /// Servertest supplies latency time in MS for the request
        /// Arguably not an accurate estimation of latency vs the specific service you are testing
        /// </summary>
        int LastLatencyPing { get; set; }

        /// <summary>
        /// Any "Unavailable" status from the server list API will be reported here
        /// </summary>
        bool IsAvailable { get; set; }

    }
}
