using System;
using System.Collections.Concurrent;
using EvnerexAudioRecorderCore.Interfaces;
using GallaVik.Interfaces;

namespace GallaVik.Tests
{
    /// <summary>
    /// Keeps every message logged, prefixed with its level.
    /// </summary>
    public class TestLogger : IVideoRecordingLogger, IAudioRecorderLogger
    {
        /// <summary>
        /// A concurrent queue, so messages logged from several threads can be added at once.
        /// </summary>
        public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// The exception itself is not kept. Tests match only the prefixed message.
        /// </summary>
        public void Error(string message, Exception Ex) => Messages.Enqueue("Error: " + message);
        public void Info(string message) => Messages.Enqueue("Info: " + message);
        public void Debug(string message) => Messages.Enqueue("Debug: " + message);
    }
}
