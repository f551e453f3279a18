using System;

namespace GallaVik.Interfaces
{
    /// <summary>
    /// Arguments of the events broadcast by IAudioVideoRecorder interface instances
    /// </summary>
    public class AudioVideoRecorderEventArgs : EventArgs
    {
        /// <summary>
        /// What happened
        /// </summary>
        public AudioVideoRecorderEventType EventType { get; }

        /// <summary>
        /// Description of the event
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The file the event concerns, or empty
        /// </summary>
        public string OutputFileName { get; }

        /// <summary>
        /// Date and time the video stream of the file was started, where known
        /// </summary>
        public DateTime? StreemStartTime { get; }

        public AudioVideoRecorderEventArgs(AudioVideoRecorderEventType eventType, string message, string outputFileName, DateTime? streemStartTime = null)
        {
            EventType = eventType;
            Message = message;
            OutputFileName = outputFileName;
            StreemStartTime = streemStartTime;
        }
    }
}
