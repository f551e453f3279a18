namespace EvnerexAudioRecorderCore.Interfaces
{
    /// <summary>
    /// The type a platform driver assembly exposes so the audio manager can create its driver.
    /// </summary>
    public interface IAudioDriverFactory
    {
        /// <summary>
        /// Create the driver object that logs to the given logger.
        /// </summary>
        IAudioDriver CreateAudioDriverObject(IAudioRecorderLogger logger);
    }
}
