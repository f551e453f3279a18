namespace GallaVik.VideoRecorderThread
{
    /// <summary>
    /// Defines the set of overallstates for the VideoCapture Thread
    /// </summary>
    public enum CaptureThreadStatus
    {
        /// <summary>
        /// the video capture thread is stopped and no recording is in progress. it can
        /// be started again.
        /// </summary>
        Stopped,
        /// <summary>
        /// The video capture thread has been told to start and is starting up
        /// </summary>
        Starting,
        /// <summary>
        /// The video capture thread has started succesfully and recording is in progress
        /// </summary>
        Started,
        /// <summary>
        /// The video capture thread is in the process of stopping.
        /// </summary>
        Stopping
    }


}
