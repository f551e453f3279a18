using System;
using System.Linq;

namespace GallaVik.Interfaces
{
    /// <summary>
    /// Provides an configuration DTO and basic validation for a recorder instance.
    /// DTO for configuring the video recorder class.
    /// </summary>
    public interface IAudioVideoRecorderConfig
    {

        /// <summary>
        /// The Path to the multiplexer external command. If not specified will first look in the current program
        /// working directory and if not found will look in the folder above the current working directory.
        /// </summary>
        string MUXFilePath { get; set; }
        /// <summary>
        /// The Path to the WEBMVP8 external command. If not specified will first look in the current program
        /// working directory and if not found will look in the folder above the current working directory.
        /// </summary>
        string VPXFilePath { get; set; }

        /// <summary>
        /// By what factor the caputred video frame size should be scaled down
        /// to reduce the bandwidth.
        /// </summary>
        int VideoFrameScaling { get; set; }
       

        /// <summary>
        /// The directory audio and video files output will be written to
        /// </summary>
        string AudioVideoOutputDirectory { get; set; }
        /// <summary>
        /// The Prefix applied to the start of each recording output file
        /// </summary>
        string AudioVideoOutputPrefix { get; set; }

        /// <summary>
        /// The number of frames captured per second of a recording.
        /// </summary>
        int VideoTargetFrameRate { get; set; }

        /// <summary>
        /// The Video output format to use for video file output.
        /// </summary>
        VideoRecordingOutputType VideoOutputType { get; set; }

        /// <summary>
        /// Set the type of output recording file to create. Defaults to OggOpus
        /// </summary>
        AudioRecordingOutputType AudioOutputType { get; set; } 

        /// <summary>
        /// Set when a new recording file is created.
        /// </summary>
        RecordingFileCreationMode RecordingFileCreationMode { get; set; }

        /// <summary>
        /// The duration in time of each recording file if recording mode is multiple files.
        /// </summary>
        TimeSpan RecordingFileCreationDuration { get; set; }


        /// <summary>
        /// Enable verbose debug mode logging of the audio and video recordign process. Intended purely for debugging.
        /// </summary>
        bool EnableDebugMode { get; set; }

        /// <summary>
        /// Get or Set the sampling rate of the input microphone. Note this is the number of samples
        /// per second expressed in Hertz (i.e. 16000 is 16 kilohertz)
        /// </summary>
        int AudioSampleRateKhz { get; set; }

        /// <summary>
        /// Get or set the input number of channels from the microphone.
        /// Valid values are 1 for mono and 2 for stereo.
        /// </summary>
        int AudioChannels { get; set; }

        /// <summary>
        /// Get or Set the number of bits that define an audio sample. Valid values are
        /// any multiple of 8 that are no larger than 32 (i.e. 8, 16 or 32). It is suggested
        /// to use 16 to ensure compatibility across different windows operating systems.
        /// </summary>
        int AudioBitsPerSample { get; set; }

        /// <summary>
        /// Set to true to specify the system default audio capture input device should be used
        /// </summary>
        bool AudioCaptureDefaultInput { get; set; }

        /// <summary>
        /// Set to true to specify the system default mixed audio output device should be used.
        /// </summary>
        bool AudioCaptureDefaultOutput { get; set; }

        /// <summary>
        /// Indicate the audio files should be deleted when the full mux process (Audio and Video combination)
        /// is completed. Setting to false will leave the audio files on the system after the recording
        /// is complete.
        /// </summary>
        bool DeleteMuxInputFiles { get; set; }


        
        
        /// <summary>
        /// Returns an independent copy with every setting copied. Implementations should copy all
        /// properties.
        /// </summary>
        IAudioVideoRecorderConfig Duplicate();


    }
}
