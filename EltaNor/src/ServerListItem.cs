namespace EltaNor {

    /// <summary>
    /// One entry of the server list returned by the Speedtest API host
    /// </summary>
    public class ServerListItem {
        public string ServerID { get; set; }

        public string ServerName { get; set; }

        public string ServerHostName { get; set; }

        public int? ServerHostPort { get; set; }

        public bool? ServerUseSSL { get; set; }

        public string ServerCountryCode { get; set; }
    }
}
