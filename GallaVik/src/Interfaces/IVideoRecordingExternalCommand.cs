namespace GallaVik.Interfaces
{
    /// <summary>
    /// Capture the options for external process commands
    /// </summary>
    public interface IVideoRecordingExternalCommand
    {


        /// <summary>
        /// Execute the external command process
        /// </summary>
        /// <returns></returns>
        bool ExecuteCommand();


        /// <summary>
        /// If an error occurred durign the execution of the command returns an error message.
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// Indicates that ExecuteCommand completed with an error. Check ErrorMessage for further details.
        /// </summary>
        bool HadError { get; }

    }
}
