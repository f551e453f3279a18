using System;

namespace EvnerexAudioRecorderCore.Interfaces
{
    /// <summary>
    /// An audio capture session created by the driver.
    /// </summary>
    public interface IAudioStreamSession : IDisposable
    {
        /// <summary>
        /// True when the session could not be set up; CaptureError tells why.
        /// </summary>
        bool HasError { get; }

        /// <summary>
        /// Why the session could not be set up.
        /// </summary>
        string CaptureError { get; }
    }
}
