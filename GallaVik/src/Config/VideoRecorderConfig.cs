using GallaVik.Interfaces;
using System;

namespace GallaVik.Config
{
    /// <summary>
    /// The Configuration data needed to start a recording. Once the configuration has been
    /// passed to the recorder changes made to its properties have no effect.
    /// </summary>
    public class VideoRecorderConfig : IVideoRecorderConfig
    {
        /// <summary>
        /// The backing fields start at zero until the constructor runs the validating setters.
        /// </summary>
        private int _targetFrameRate;
        private int _frameScaling;
        private TimeSpan _recordingFileCreationDuration;

        /// <summary>
        /// The Path to the WEBM VP8 external command. If not specified will first look in the current program
        /// working directory and if not found will look in the folder above the current working directory.
        /// </summary>
        public string VPXFilePath { get; set; }

        /// <summary>
        /// By what factor the caputred video frame size should be scaled down
        /// to reduce the bandwidth.
        /// </summary>
        public int FrameScaling
        {
            get 
            {
                return _frameScaling;
            }
            set 
            {
                if (value < 1)
                {
                    throw new ArgumentException("FrameScaling must be set to a postive number greater than 1");
                }

                if (value > 4)
                {
                    throw new ArgumentException("FrameScaling greater than 4 not supported.");
                }
                _frameScaling = value;
            }
        }

        /// <summary>
        /// The directory video files output will be written to
        /// </summary>
        public string VideoOutputDirectory{get;set;}
        /// <summary>
        /// The Prefix applied to the start of each recording output file
        /// </summary>
        public string VideoOutputPrefix{get;set;}

        /// <summary>
        /// The number of frames captured per second of a recording.
        /// </summary>
        public int TargetFrameRate
        {
            get 
            {
                return _targetFrameRate;
            }
            set
            {
                // Together with the next check, this means 1 is the only accepted frame rate.
                if (value < 1)
                {
                    throw new ArgumentException("TargetFrameRate less than 1 not supported", "TargetFrameRate");
                }
                
                if (value > 1)
                {
                    throw new ArgumentException("TargetFrameRate greater than 1 not supported", "TargetFrameRate");
                }
                _targetFrameRate = value;
                
            }
        }

        /// <summary>
        /// The Video output format to use for video file output.
        /// </summary>
        public VideoRecordingOutputType VideoOutputType{get;set;}

        /// <summary>
        /// Set when a new recording file is created.
        /// </summary>
        public RecordingFileCreationMode RecordingFileCreationMode{get;set;}

        /// <summary>
        /// The duration in time of each recording file if recording mode is multiple files.
        /// </summary>
        public TimeSpan RecordingFileCreationDuration
        {
            get 
            {
                return _recordingFileCreationDuration;
            }
            set 
            {

                if (value.TotalMilliseconds < 5000)
                {
                    throw new ArgumentException("Recording File Creation Duration cannot be less that 5 seconds", "RecordingFileCreationDuration");
                }
                _recordingFileCreationDuration = value;
            }
        }


        /// <summary>
        /// Enable verbose debug mode logging of the recording process. Intended purely for debugging.
        /// </summary>
        public bool EnableDebugMode{get;set;}

        /// <summary>
        /// Copies each property through its validating setter. FrameScaling and TargetFrameRate are
        /// assigned first, and all values come from an already valid instance, so none of them
        /// should throw.
        /// </summary>
        public IVideoRecorderConfig Duplicate()
        {
            IVideoRecorderConfig result = new VideoRecorderConfig();


            result.FrameScaling = FrameScaling;
            result.TargetFrameRate = TargetFrameRate;
            result.VideoOutputDirectory = VideoOutputDirectory;
            result.VideoOutputPrefix = VideoOutputPrefix;
            result.VPXFilePath = VPXFilePath;
            result.VideoOutputType = VideoOutputType;
            result.RecordingFileCreationMode = RecordingFileCreationMode;
            result.RecordingFileCreationDuration = RecordingFileCreationDuration;
            result.EnableDebugMode = EnableDebugMode;

            return result;

        }

        /// <summary>
        /// The defaults must pass the setters. TargetFrameRate must be exactly 1, and FrameScaling
        /// must be between 1 and 4.
        /// </summary>
        public VideoRecorderConfig()
        {
            FrameScaling = 2;
            VideoOutputPrefix = "VideoRecording";
            TargetFrameRate = 1;
            VideoOutputType = VideoRecordingOutputType.webm;
            RecordingFileCreationMode = RecordingFileCreationMode.SingleFile;
            RecordingFileCreationDuration = TimeSpan.FromMinutes(2);
            EnableDebugMode = false;
        }

    }
}
