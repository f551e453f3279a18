using EvnerexAudioRecorderCore.Interfaces;
using System;

namespace JalviLix
{
    /// <summary>
    /// Proxy IAudioRecorderLogger class that we will pass to the audio driver (It will include a prefix for audio logs)
    /// </summary>
    class AudioLoggerProxy : IAudioRecorderLogger
    {
        /// <summary>
        /// The logger that we are proxying for
        /// </summary>
        private IAudioRecorderLogger _logger;
        /// <summary>
        /// Settable after construction so the single proxy handed to the driver can be pointed at a
        /// new logger on each Initialise call.
        /// </summary>
        public IAudioRecorderLogger Logger { get => _logger; set => _logger = value; }

        /// <summary>
        /// Log an Error
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="Ex">Exception associated with the error</param>
        public void Error(string message, Exception Ex)
        {
            // Messages are dropped, not queued, while no target logger is set, so anything logged
            // before Initialise supplies one is lost.
            if (_logger != null)
            {
                // Each message gets the same "[AUDIO] " prefix so driver output can be told apart
                // in a shared log.
                _logger.Error("[AUDIO] " + message, Ex);
            }
        }

        /// <summary>
        /// Log Information
        /// </summary>
        /// <param name="message">Message to log</param>
        public void Info(string message)
        {
            if (_logger != null)
            {
                _logger.Info("[AUDIO] " + message);
            }
        }

        /// <summary>
        /// Log Debug
        /// </summary>
        /// <param name="message">Message to Log</param>
        public void Debug(string message)
        {
            if (_logger != null)
            {
                _logger.Debug("[AUDIO] " + message);
            }
        }
    }
}
