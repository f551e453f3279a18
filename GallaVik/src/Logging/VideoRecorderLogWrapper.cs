using System;
using GallaVik.Interfaces;
using EvnerexAudioRecorderCore.Interfaces;

namespace GallaVik.Logging
{
    /// <summary>
    /// Wraps the caller's logger for the recorder and the audio driver. Debug messages are passed
    /// on only while EnableDebugMode is set, which the recorder sets from each recording's
    /// configuration.
    /// </summary>
    public class VideoRecorderLogWrapper : IVideoRecordingLogger, IAudioRecorderLogger
    {
        private readonly IVideoRecordingLogger _logger;

        public bool EnableDebugMode { get; set; }

        public VideoRecorderLogWrapper(IVideoRecordingLogger logger)
        {
            _logger = logger;
        }

        public void Error(string message, Exception Ex)
        {
            _logger?.Error(message, Ex);
        }

        public void Info(string message)
        {
            _logger?.Info(message);
        }

        public void Debug(string message)
        {
            if (EnableDebugMode)
            {
                _logger?.Debug(message);
            }
        }
    }
}
