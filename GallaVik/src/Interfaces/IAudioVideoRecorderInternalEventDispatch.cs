namespace GallaVik.Interfaces
{
    /// <summary>
    /// Interface defining the event dispatch function for the audio video recorder class.
    /// </summary>
    public interface IAudioVideoRecorderInternalEventDispatch
    {

        /// <summary>
        /// Raises the given recorder event to subscribers.
        /// </summary>
        void DispatchEvent(AudioVideoRecorderEventArgs Args);

    }
}
