using System;

namespace GallaVik.Interfaces
{
    /// <summary>
    /// Provides an configuration DTO and basic validation for a recorder instance.
    /// DTO for configuring the video recorder class.
    /// </summary>
    public interface IVideoRecorderConfig
    {
        /// <summary>
        /// The Path to the WEBM VP8 external command. If not specified will first look in the current program
        /// working directory and if not found will look in the folder above the current working directory.
        /// </summary>
        string VPXFilePath { get; set; }
       

        /// <summary>
        /// By what factor the caputred video frame size should be scaled down
        /// to reduce the bandwidth.
        /// </summary>
        int FrameScaling { get; set; }

        
        /// <summary>
        /// The directory video files output will be written to
        /// </summary>
        string VideoOutputDirectory { get; set; }
        /// <summary>
        /// The Prefix applied to the start of each recording output file
        /// </summary>
        string VideoOutputPrefix { get; set; }

        /// <summary>
        /// The number of frames captured per second of a recording.
        /// </summary>
        int TargetFrameRate { get; set; }

        /// <summary>
        /// The Video output format to use for video file output.
        /// </summary>
        VideoRecordingOutputType VideoOutputType { get; set; }

        /// <summary>
        /// Set when a new recording file is created.
        /// </summary>
        RecordingFileCreationMode RecordingFileCreationMode { get; set; }

        /// <summary>
        /// The duration in time of each recording file if recording mode is multiple files.
        /// </summary>
        TimeSpan RecordingFileCreationDuration { get; set; }


        /// <summary>
        /// Enable verbose debug mode logging of the recording process. Intended purely for debugging.
        /// </summary>
        bool EnableDebugMode { get; set; }


        
        /// <summary>
        /// Returns an independent copy of this configuration with every property copied. Later
        /// changes to the copy or to the original do not affect each other.
        /// </summary>
        IVideoRecorderConfig Duplicate();

    }
}
