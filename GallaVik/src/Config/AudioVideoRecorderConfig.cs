using GallaVik.Interfaces;
using System;
using System.Linq;

namespace GallaVik.Config
{
    /// <summary>
    /// Holds the settings for a combined audio and video recording. Setters that validate throw
    /// ArgumentException, so the constructor and Duplicate both rely on every default and copied
    /// value already being in range.
    /// </summary>
    public class AudioVideoRecorderConfig : IAudioVideoRecorderConfig
    {
        private int _targetFrameRate;
        private int _frameScaling;
        private TimeSpan _recordingFileCreationDuration;


        /// <summary>
        /// The Path to the WEBMVP8 external command. If not specified will first look in the current program
        /// working directory and if not found will look in the folder above the current working directory.
        /// </summary>
        public string VPXFilePath { get; set; }

        /// <summary>
        /// The Path to the multiplexer external command. If not specified will first look in the current program
        /// working directory and if not found will look in the folder above the current working directory.
        /// </summary>
        public string MUXFilePath { get; set; }


        /// <summary>
        /// By what factor the caputred video frame size should be scaled down
        /// to reduce the bandwidth.
        /// </summary>
        public int VideoFrameScaling
        {
            get 
            {
                return _frameScaling;
            }
            set 
            {
                // Accepted range is 1 to 4 inclusive, so a value of 1 passes here and means no
                // reduction.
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
        /// The directory audio and video files output will be written to
        /// </summary>
        public string AudioVideoOutputDirectory{get;set;}
        /// <summary>
        /// The Prefix applied to the start of each recording output file
        /// </summary>
        public string AudioVideoOutputPrefix{get;set;}

        /// <summary>
        /// The number of frames captured per second of a recording.
        /// </summary>
        public int VideoTargetFrameRate
        {
            get 
            {
                return _targetFrameRate;
            }
            set
            {
                // Unlike VideoRecorderConfig.TargetFrameRate, no range check is made here, so zero
                // or negative values are stored as given.
                _targetFrameRate = value;
                
            }
        }

        /// <summary>
        /// The Video output format to use for video file output.
        /// </summary>
        public VideoRecordingOutputType VideoOutputType{get;set;}

        /// <summary>
        /// Set the type of output recording file to create. Defaults to OggOpus
        /// </summary>
        public AudioRecordingOutputType AudioOutputType { get; set; } 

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

                // Rejects anything under 5000 ms. The check applies in both file creation modes,
                // not only MultipleFiles.
                if (value.TotalMilliseconds < 5000)
                {
                    throw new ArgumentException("Recording File Creation Duration cannot be less that 5 seconds", "RecordingFileCreationDuration");
                }
                _recordingFileCreationDuration = value;
            }
        }


        /// <summary>
        /// Enable verbose debug mode logging of the audio and video recordign process. Intended purely for debugging.
        /// </summary>
        public bool EnableDebugMode{get;set;}

        /// <summary>
        /// Get or Set the sampling rate of the input microphone. Note this is the number of samples
        /// per second expressed in Hertz (i.e. 16000 is 16 kilohertz)
        /// </summary>
        public int AudioSampleRateKhz { get; set; }

        /// <summary>
        /// Get or set the input number of channels from the microphone.
        /// Valid values are 1 for mono and 2 for stereo.
        /// </summary>
        public int AudioChannels { get; set; }

        /// <summary>
        /// Get or Set the number of bits that define an audio sample. Valid values are
        /// any multiple of 8 that are no larger than 32 (i.e. 8, 16 or 32). It is suggested
        /// to use 16 to ensure compatibility across different windows operating systems.
        /// </summary>
        public int AudioBitsPerSample { get; set; }

        /// <summary>
        /// Set to true to specify the system default audio capture input device should be used
        /// </summary>
        public bool AudioCaptureDefaultInput { get; set; } 

        /// <summary>
        /// Set to true to specify the system default mixed audio output device should be used.
        /// </summary>
        public bool AudioCaptureDefaultOutput { get; set; }

        /// <summary>
        /// Indicate the audio files should be deleted when the full mux process (Audio and Video combination)
        /// is completed. Setting to false will leave the audio files on the system after the recording
        /// is complete.
        /// </summary>
        public bool DeleteMuxInputFiles { get; set; }


        /// <summary>
        /// Builds a copy by assigning every property through its setter, so the copy goes through
        /// the same validation as the original. A property added to this class must also be copied
        /// here, or the copy will keep the constructor default for it.
        /// </summary>
        public IAudioVideoRecorderConfig Duplicate()
        {
            // A new instance starts with the constructor defaults, which are then overwritten one
            // by one.
            IAudioVideoRecorderConfig result = new AudioVideoRecorderConfig();


            
            result.VideoFrameScaling = VideoFrameScaling;
            result.VideoTargetFrameRate = VideoTargetFrameRate;
            result.AudioVideoOutputDirectory = AudioVideoOutputDirectory;
            result.AudioVideoOutputPrefix = AudioVideoOutputPrefix;
            result.VPXFilePath = VPXFilePath;
            result.MUXFilePath = MUXFilePath;
            result.VideoOutputType = VideoOutputType;
            result.AudioOutputType = AudioOutputType;
            result.RecordingFileCreationMode = RecordingFileCreationMode;
            result.RecordingFileCreationDuration = RecordingFileCreationDuration;
            result.EnableDebugMode = EnableDebugMode;
            result.AudioSampleRateKhz = AudioSampleRateKhz;
            result.AudioChannels = AudioChannels;
            result.AudioCaptureDefaultInput = AudioCaptureDefaultInput;
            result.AudioCaptureDefaultOutput = AudioCaptureDefaultOutput;
            result.AudioBitsPerSample = AudioBitsPerSample;
            result.DeleteMuxInputFiles = DeleteMuxInputFiles;

            return result;

        }

        /// <summary>
        /// Each default must satisfy its setter's checks, or constructing the config throws. For
        /// example, a scaling of 2 is within 1 to 4, and 2 minutes is at least 5 seconds.
        /// </summary>
        public AudioVideoRecorderConfig()
        {
            VideoFrameScaling = 2;
            AudioVideoOutputPrefix = "VideoRecording";
            VideoTargetFrameRate = 1;
            VideoOutputType = VideoRecordingOutputType.webm;
            AudioOutputType = AudioRecordingOutputType.OggOpus;
            RecordingFileCreationMode = RecordingFileCreationMode.SingleFile;
            RecordingFileCreationDuration = TimeSpan.FromMinutes(2);
            EnableDebugMode = false;
            // Together these give 16000 samples per second, 2 channels and 16 bits. That is 32
            // samples per channel per ms × 2 bytes × 2 channels = 64 PCM bytes per ms of audio.
            AudioSampleRateKhz = 16000;
            AudioChannels = 2;
            AudioBitsPerSample = 16;
            AudioCaptureDefaultInput = true;
            AudioCaptureDefaultOutput = true;
            DeleteMuxInputFiles = true;
        }
    }
}
