using System;

namespace EvnerexAudioRecorderCore.Interfaces
{
    /// <summary>
    /// Logging interface handed to the audio manager and on to the platform audio driver.
    /// </summary>
    public interface IAudioRecorderLogger
    {
        /// <summary>
        /// Log an Error
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="Ex">Exception associated with the error, or null</param>
        void Error(string message, Exception Ex);

        /// <summary>
        /// Log Information
        /// </summary>
        /// <param name="message">Message to log</param>
        void Info(string message);

        /// <summary>
        /// Log Debug
        /// </summary>
        /// <param name="message">Message to log</param>
        void Debug(string message);
    }
}
