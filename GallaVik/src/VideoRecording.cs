namespace GallaVik
{
    /// <summary>
    /// Static factory for the two recorder kinds. Each call wraps the caller's logger and builds a
    /// manager whose constructor starts its own background recording thread at once.
    /// </summary>
    public class VideoRecording
    {
        /// <summary>
        /// Create a Video Recorder instance providing access to configuration and control of recording behaviour.
        /// </summary>
        /// <param name="captureSource">A Video Recording Screen Capture instance used to capture the desktop screen.</param>
        /// <param name="logger">Logger object to be used by the video capture library to log activities</param>
        /// <returns>An instance implementing IVideoRecorder</returns>
        public static Interfaces.IVideoRecorder CreateVideoRecorder(Interfaces.IVideoRecordingScreenCapture captureSource, Interfaces.IVideoRecordingLogger logger)
        {
            // The caller's logger is wrapped so the recorder can switch debug logging on per
            // recording without touching the caller's logger.
            Logging.VideoRecorderLogWrapper wrappedLogger = new Logging.VideoRecorderLogWrapper(logger);
            return new VideoRecorderThread.VRThreadManager(captureSource, wrappedLogger);
        }

        /// <summary>
        /// Create an AudioVideoRecorder instance providing access to configuration and control of recording behaviour.
        /// </summary>
        /// <param name="captureSource">A Video Recording Screen Capture instance used to capture the desktop screen.</param>
        /// <param name="logger">Logger object to be used by the video capture library to log activities</param>
        /// <returns>An instance implementing IAudioVideoRecording</returns>
        public static Interfaces.IAudioVideoRecorder CreateAudioVideoRecorder(Interfaces.IVideoRecordingScreenCapture captureSource, Interfaces.IVideoRecordingLogger logger)
        {
            // The audio-video manager also initialises the shared audio manager in its
            // constructor; when that fails it only logs, and recording goes on with video alone.
            Logging.VideoRecorderLogWrapper wrappedLogger = new Logging.VideoRecorderLogWrapper(logger);
            return new VideoRecorderThread.AVRThreadManager(captureSource, wrappedLogger);
        }
    }
}
