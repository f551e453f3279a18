using System;

namespace GallaVik.Interfaces
{
    /// <summary>
    /// Provides a logging interface suitable for logging debug and recording errors.
    /// </summary>
    public interface IVideoRecordingLogger
    {
        /// <summary>
        /// Record an error level message. this is a logical failure of the software. there may
        /// be a companion exception, otherwise the exception is supplied as null.
        /// </summary>
        /// <param name="message">The Log Message </param>
        /// <param name="Ex">The Exception thrown with the message.</param>
        void Error(string message, Exception Ex);


        /// <summary>
        /// Log an info level message to the log file. This is informational
        /// messages for understanding flow and state of software
        /// </summary>
        /// <param name="message">The Log Message</param>
        void Info(string message);

        /// <summary>
        /// Log A debug level message to the log file. This is information for
        /// debug purposes which would not normally be written to logs.
        /// </summary>
        /// <param name="message">The Log Message</param>
        void Debug(string message);
    }
}
