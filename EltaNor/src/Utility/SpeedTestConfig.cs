namespace EltaNor.Utility {

    /// <summary>
    /// Configuration handed to SpeedTestRunner.InitialiseCore: where the Speedtest API host is and how to test
    /// </summary>
    public class SpeedTestConfig {
        /// <summary>
        /// Host name or address of the Speedtest API host that lists the servers
        /// </summary>
        public string APIHostDomainName { get; set; }

        /// <summary>
        /// Port of the API host; 0 or below means the default port for the scheme
        /// </summary>
        public int APIHostPort { get; set; }

        /// <summary>
        /// Call the API host with https instead of http
        /// </summary>
        public bool UseSSL { get; set; }

        /// <summary>
        /// Number of workers transferring at once during a download or upload test
        /// </summary>
        public int MaxThreads { get; set; }

        /// <summary>
        /// Length of the download test
        /// </summary>
        public int DownloadTestLengthInSeconds { get; set; }

        /// <summary>
        /// Length of the upload test
        /// </summary>
        public int UploadTestLengthInSeconds { get; set; }

        /// <summary>
        /// Pass debug messages on to the logger
        /// </summary>
        public bool Debug { get; set; }
    }
}
