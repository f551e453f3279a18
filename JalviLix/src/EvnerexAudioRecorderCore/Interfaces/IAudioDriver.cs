namespace EvnerexAudioRecorderCore.Interfaces
{
    /// <summary>
    /// A platform audio driver: creates capture sessions that deliver PCM packets to a callback,
    /// and Opus encoders for the captured PCM.
    /// </summary>
    public interface IAudioDriver
    {
        /// <summary>
        /// Create a capture configuration with the driver's defaults.
        /// </summary>
        IAudioCaptureConfig CreateAudioCaptureConfig();

        /// <summary>
        /// Create a capture session for the configuration. Check HasError on the result.
        /// </summary>
        IAudioStreamSession CreateAudioCaptureSession(IAudioCaptureConfig config);

        /// <summary>
        /// Start delivering packets to the session's callback.
        /// </summary>
        void StartAudioCaptureSession(IAudioStreamSession session);

        /// <summary>
        /// Stop the session; no callback runs after this returns.
        /// </summary>
        void EndAudioCaptureSession(IAudioStreamSession session);

        /// <summary>
        /// Create an Opus encoder for 16 bit interleaved PCM at the given rate and channel count.
        /// </summary>
        IOpusEncoder CreateOpusEncoder(OpusApplicationType applicationType, int sampleRate, int channels);
    }
}
