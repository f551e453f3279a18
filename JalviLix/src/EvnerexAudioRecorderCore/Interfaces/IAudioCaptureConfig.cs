namespace EvnerexAudioRecorderCore.Interfaces
{
    /// <summary>
    /// Called by a capture session for every packet of captured PCM.
    /// </summary>
    public delegate CaptureFuncResult CallBackFunc(IAudioPacket AudioPacket);

    /// <summary>
    /// Settings of one audio capture session.
    /// </summary>
    public interface IAudioCaptureConfig
    {
        /// <summary>
        /// Capture the system default input device (microphone).
        /// </summary>
        bool CaptureDefaultInput { get; set; }

        /// <summary>
        /// Capture the system default output device (what is played).
        /// </summary>
        bool CaptureDefaultOutput { get; set; }

        /// <summary>
        /// Receives each captured packet.
        /// </summary>
        CallBackFunc CallBackFunc { get; set; }

        /// <summary>
        /// Channels of the PCM handed to the callback.
        /// </summary>
        int AudioOutputChannels { get; set; }

        /// <summary>
        /// Samples per second of the PCM handed to the callback.
        /// </summary>
        int AudioOutputSampleRate { get; set; }

        /// <summary>
        /// Folder the recording is written to.
        /// </summary>
        string RecordingOutputPath { get; set; }

        /// <summary>
        /// Verbose driver logging.
        /// </summary>
        bool DebugMode { get; set; }
    }
}
