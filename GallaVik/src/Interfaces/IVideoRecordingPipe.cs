using System;
using System.IO;


namespace GallaVik.Interfaces
{
    /// <summary>
    /// Wraps the concept of a output destination for the video frames 
    /// </summary>
    internal interface IVideoRecordingPipe
    {

        /// <summary>
        /// File name and path to the generated video file
        /// </summary>
        string OutputFileName { get; }


        /// <summary>
        /// Date and time the video stream was started
        /// </summary>
        DateTime StartTime { get; }



        /// <summary>
        /// True if the video pipe output was successfully started and is ready to record video frames
        /// </summary>
        bool IsOpen { get; }



        /// <summary>
        /// The text stream that all output should be written to.
        /// </summary>
        StreamWriter WriteStream { get; }



        /// <summary>
        /// Opens and prepairs the output pipe to accept video encoded video frames.
        /// </summary>
        /// <returns></returns>
        bool OpenPipe();




        /// <summary>
        /// Closes the output pipe ending the video recording process.
        /// </summary>
        /// <returns></returns>
        bool ClosePipe();





    }
}
