using System;

namespace GallaVik.Interfaces
{
    /// <summary>
    /// Interface defining the contract for an isntance of the video recorder that provides the ability
    /// to record the contents of the current primary display into a video file.
    /// </summary>
    public interface IVideoRecorder : IDisposable
    {

        /// <summary>
        /// returns true if the recorder is currently capturing a recording.
        /// </summary>
        bool IsRecording { get; }

        /// <summary>
        /// Instructs the recorder to start capuring a video recording
        /// </summary>
        /// <returns></returns>
        bool StartVideoRecording(IVideoRecorderConfig configuration);

        /// <summary>
        /// Instructs the recorder to stop the current in progress recording.
        /// </summary>
        /// <returns></returns>
        bool StopVideoRecording();

        /// <summary>
        /// Creates and returns a clean configuration object that can be used to overcontrol the configuration of ar subsequent recordings
        /// </summary>
        /// <returns></returns>
        IVideoRecorderConfig CreateConfiguration();


        /// <summary>
        /// Shut down and destroy this recorder instance.
        /// </summary>
        /// <returns></returns>
        bool Shutdown();


        /// <summary>
        /// Core video recorder event handler.
        /// </summary>
        event VideoRecorderEventHandler VideoRecorderEvents;
    }
}
