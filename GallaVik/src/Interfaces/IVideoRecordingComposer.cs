using System;
using System.Linq;

namespace GallaVik.Interfaces
{
    /// <summary>
    /// Provides a common interface for combining a capture source with control
    /// over starting and stopping to combine a range of screen captures into
    /// a video file output.
    /// </summary>
    internal interface IVideoRecordingComposer
    {

        /// <summary>
        /// File name and path to the generated video file
        /// </summary>
        string OutputFileName { get; }


        /// <summary>
        /// Date and time the video stream was started
        /// </summary>
        DateTime? StreemStartTime { get; }


        /// <summary>
        /// The number of frames written to the video file during the capture process.
        /// </summary>
        long FramesWritten { get; }


        /// <summary>
        /// Starts the capture operation by opening the output file
        /// </summary>
        /// <returns></returns>
        bool InitialiseRecording();

        /// <summary>
        /// Closes the capture operation by closing the output file
        /// </summary>
        /// <returns></returns>
        bool FinishRecording();

        /// <summary>
        /// Captures the current video frame image from the Capture source.
        /// </summary>
        void CaptureFrame();

    }
}
