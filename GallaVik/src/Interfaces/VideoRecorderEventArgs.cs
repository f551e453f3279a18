using System;

namespace GallaVik.Interfaces
{
    /// <summary>
    /// Arguments of the events broadcast by IVideoRecorder interface instances
    /// </summary>
    public class VideoRecorderEventArgs : EventArgs
    {
        /// <summary>
        /// What happened
        /// </summary>
        public VideoRecorderEventType EventType { get; }

        /// <summary>
        /// Description of the event
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The video file the event concerns, or empty
        /// </summary>
        public string OutputFileName { get; }

        public VideoRecorderEventArgs(VideoRecorderEventType eventType, string message, string outputFileName)
        {
            EventType = eventType;
            Message = message;
            OutputFileName = outputFileName;
        }
    }
}
