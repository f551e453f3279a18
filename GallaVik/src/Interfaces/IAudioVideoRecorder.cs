using System;
using System.Linq;

namespace GallaVik.Interfaces
{
    /// <summary>
    /// Interface defining the contract for an isntance of the audio and video recorder that provides the ability
    /// to record both the contents of the primary display with the audio samples captured from the default
    /// microphone device.
    /// </summary>
    public interface IAudioVideoRecorder : IDisposable
    {

        /// <summary>
        /// returns true if the recorder is currently capturing a recording.
        /// </summary>
        bool IsRecording { get; }

        /// <summary>
        /// Instructs the recorder to start capuring a video recording
        /// </summary>
        /// <returns></returns>
        bool StartAudioVideoRecording(IAudioVideoRecorderConfig configuration);

        /// <summary>
        /// Instructs the recorder to stop the current in progress recording.
        /// </summary>
        /// <returns></returns>
        bool StopAudioVideoRecording();

        /// <summary>
        /// Creates and returns a clean configuration object that can be used to overcontrol the configuration of ar subsequent recordings
        /// </summary>
        /// <returns></returns>
        IAudioVideoRecorderConfig CreateConfiguration();


        /// <summary>
        /// Shut down and destroy this recorder instance.
        /// </summary>
        /// <returns></returns>
        bool Shutdown();


        /// <summary>
        /// Core video recorder event handler.
        /// </summary>
        event AudioVideoRecorderEventHandler AudioVideoRecorderEvents;
    }
}
