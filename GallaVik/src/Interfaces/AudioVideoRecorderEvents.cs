namespace GallaVik.Interfaces
{
    /// <summary>
    /// Handler for events broadcast by IAudioVideoRecorder interface instances
    /// </summary>
    public delegate void AudioVideoRecorderEventHandler(object sender, AudioVideoRecorderEventArgs args);

    /// <summary>
    /// Defines all recorder event types broadcast by IAudioVideoRecorder interface instances
    /// </summary>
    public enum AudioVideoRecorderEventType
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
        VideoRecordingError,

        /// <summary>
        /// recieved when the audio plugin is started
        /// </summary>
        AudioRecordingStarted,

        /// <summary>
        /// recieved when the audio plugin is stopped
        /// </summary>
        AudioRecordingStopped,

        /// <summary>
        /// recieved when there is a fatal audio erro
        /// </summary>
        AudioRecordingError,
        
        /// <summary>
        /// received when the mux process has started after the video completes
        /// </summary>
        MuxStarted,

        /// <summary>
        /// received when the mux process has completed
        /// </summary>
        MuxStopped,

        /// <summary>
        /// received if there is a fatal mux error
        /// </summary>
        MuxError
    }
}
