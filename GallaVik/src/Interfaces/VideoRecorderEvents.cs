namespace GallaVik.Interfaces
{
    /// <summary>
    /// Handler for events broadcast by IVideoRecorder interface instances
    /// </summary>
    public delegate void VideoRecorderEventHandler(object sender, VideoRecorderEventArgs args);

    /// <summary>
    /// Defines all recorder event types broadcast by IVideoRecorder interface instances
    /// </summary>
    public enum VideoRecorderEventType
    {

        /// <summary>
        /// receieved after the Shutdown method is called indicating the video recorder has been shutdown.
        /// the intance should not be used after this point
        /// </summary>
        Shutdown,

        /// <summary>
        /// Recieved when the video recording internal recording thread has been started and video frames are being captured.
        /// </summary>
        VideoRecordingStarted,

        /// <summary>
        /// Received when the video recording process has been completed including all video file writing.
        /// This event is received regardless of whether StopVideoCapture was called manually or if the recording was automatically
        /// stopped becaused a screen resoltion change occurred.
        /// </summary>
        VideoRecordingStopped,

        /// <summary>
        /// Recieved when a fatal error occurs during the video recording operation and video recording has been stopped.
        /// </summary>
        VideoRecordingError

    }
}
