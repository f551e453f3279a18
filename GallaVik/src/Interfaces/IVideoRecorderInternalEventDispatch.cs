namespace GallaVik.Interfaces
{
    /// <summary>
    /// Interface defining the event dispatch function for the video recorder class.
    /// </summary>
    public interface IVideoRecorderInternalEventDispatch
    {

        /// <summary>
        /// Raises the given video recorder event to subscribers.
        /// </summary>
        void DispatchEvent(VideoRecorderEventArgs Args);

    }
}
