namespace EvnerexAudioRecorderCore.Interfaces
{
    /// <summary>
    /// Gives access to the platform audio driver once it has been loaded.
    /// </summary>
    public interface IAudioManager
    {
        /// <summary>
        /// The loaded platform driver, or null while not initialised.
        /// </summary>
        IAudioDriver AudioDriver { get; }

        /// <summary>
        /// True once the platform driver has been loaded.
        /// </summary>
        bool IsInitialised { get; }

        /// <summary>
        /// Load the platform driver (if not loaded yet) and log to the given logger.
        /// </summary>
        /// <param name="logger">Logging Interface (To provide Logging)</param>
        /// <returns>True if successfully intialised, else False</returns>
        bool Initialise(IAudioRecorderLogger logger);
    }
}
