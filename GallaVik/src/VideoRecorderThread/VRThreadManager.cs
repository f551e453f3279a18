using System;
using GallaVik.Logging;

namespace GallaVik.VideoRecorderThread
{
    /// <summary>
    /// The video-only recorder. It runs an AVRThreadManager (its recording thread and handshake
    /// events) with audio capture switched off in every configuration it hands on, and passes the
    /// video events on to its own subscribers.
    /// </summary>
    public class VRThreadManager : Interfaces.IVideoRecorder, Interfaces.IVideoRecorderInternalEventDispatch
    {
        private readonly AVRThreadManager _recorder;

        public bool IsRecording => _recorder.IsRecording;

        public VRThreadManager(Interfaces.IVideoRecordingScreenCapture captureSource, VideoRecorderLogWrapper logger)
        {
            _recorder = new AVRThreadManager(captureSource, logger);
            _recorder.AudioVideoRecorderEvents += OnAudioVideoRecorderEvent;
        }

        public bool StartVideoRecording(Interfaces.IVideoRecorderConfig configuration)
        {
            return _recorder.StartAudioVideoRecording(configuration == null ? null : new Config.AudioVideoRecorderConfig
            {
                VPXFilePath = configuration.VPXFilePath,
                VideoFrameScaling = configuration.FrameScaling,
                AudioVideoOutputDirectory = configuration.VideoOutputDirectory,
                AudioVideoOutputPrefix = configuration.VideoOutputPrefix,
                VideoTargetFrameRate = configuration.TargetFrameRate,
                VideoOutputType = configuration.VideoOutputType,
                RecordingFileCreationMode = configuration.RecordingFileCreationMode,
                RecordingFileCreationDuration = configuration.RecordingFileCreationDuration,
                EnableDebugMode = configuration.EnableDebugMode,
                AudioCaptureDefaultInput = false,
                AudioCaptureDefaultOutput = false
            });
        }

        public bool StopVideoRecording()
        {
            return _recorder.StopAudioVideoRecording();
        }

        public Interfaces.IVideoRecorderConfig CreateConfiguration()
        {
            return new Config.VideoRecorderConfig();
        }

        public bool Shutdown()
        {
            return _recorder.Shutdown();
        }

        public void Dispose()
        {
            _recorder.Dispose();
        }

        /// <summary>
        /// Video events have the same names in both event types; audio and mux events are dropped.
        /// </summary>
        private void OnAudioVideoRecorderEvent(object sender, Interfaces.AudioVideoRecorderEventArgs args)
        {
            if (Enum.TryParse(args.EventType.ToString(), out Interfaces.VideoRecorderEventType eventType))
            {
                DispatchEvent(new Interfaces.VideoRecorderEventArgs(eventType, args.Message, args.OutputFileName));
            }
        }

        #region "Internal Event Dispatch"
        public event Interfaces.VideoRecorderEventHandler VideoRecorderEvents;

        /// <summary>
        /// Subscribers are called on the thread the recorder raised the event on, which is a
        /// thread-pool thread of its own for each event.
        /// </summary>
        public void DispatchEvent(Interfaces.VideoRecorderEventArgs Args)
        {
            VideoRecorderEvents?.Invoke(this, Args);
        }
        #endregion
    }
}
