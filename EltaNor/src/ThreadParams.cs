using System.Threading;

namespace EltaNor {

    /// <summary>
    /// What each download worker thread is started with
    /// </summary>
    public class ThreadParams {
        /// <summary>
        /// Set by the worker when its loop ends
        /// </summary>
        public ManualResetEvent Event { get; set; }

        /// <summary>
        /// Ends the worker's loop when the test time is up
        /// </summary>
        public CancellationToken Token { get; set; }

        /// <summary>
        /// Server to download from
        /// </summary>
        public ISpeedTestServer Server { get; set; }
    }
}
