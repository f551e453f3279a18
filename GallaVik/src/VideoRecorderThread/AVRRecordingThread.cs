/*
 * Records the screen, and optionally audio, on a dedicated background thread that is driven by a
 * message queue and a quit event. Run signals start-up, then loops on WaitAny. Each timeout
 * captures one video frame, while queued messages start or stop streams. StartNewStream applies
 * the pending configuration, opens a video pipe and composer, and opens an audio capture session
 * whose callback feeds the audio composer. StopCurrentStream finishes both composers and, when
 * both files exist, runs an external mux command. All recording state is touched from the Run
 * thread, apart from the audio callback, which only reads the audio composer field.
 */
using EvnerexAudioRecorderCore.Interfaces;
using GallaVik.Logging;
using GallaVik.Pipes;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using GallaVik.Composer;
using GallaVik.ExternalCommands;

using GallaVik.Interfaces;

using AM = JalviLix;
using AC = EvnerexAudioRecorderCore;

namespace GallaVik.VideoRecorderThread
{
    public class AVRRecordingThread
    {
        /// <summary>
        /// Wait-handle indices matching WaitAny's return value for _waitHandles: quit is slot 0 and
        /// message is slot 1.
        /// </summary>
        private const int QUITEVENT = 0;
        private const int MESSAGEEVENT = 1;
        public const int MSG_SHUTDOWN = 2;
        public const int MSG_STARTRECORDING = 3;
        public const int MSG_STOPRECORDING = 4;

        /// <summary>
        /// Signalled by Run once start-up is done, so the creator's wait can return.
        /// </summary>
        private EventWaitHandle _initCompleteEvent;
        /// <summary>
        /// Signalled as the very last step of Run, after shutdown, so a waiter knows the thread is
        /// finishing.
        /// </summary>
        private EventWaitHandle _ShutdownEvent;

        private EventWaitHandle _quitEvent;

        private EventWaitHandle _MessageInQueueEvent;
        /// <summary>
        /// Pending message codes, in the order they were posted. They are drained one per loop
        /// iteration.
        /// </summary>
        private ConcurrentQueue<int> _messageQueue;
        private WaitHandle[] _waitHandles;

        private DateTime _recordingStartTime;
        /// <summary>
        /// Countdown of frames left in the current segment. It is set when a stream starts and
        /// decremented after each successful capture; below zero it triggers a file rotation in
        /// MultipleFiles mode.
        /// </summary>
        private int _recordingFrameToCapture;

        private Interfaces.IAudioVideoRecorderConfig _currentConfig;
        /// <summary>
        /// Configuration waiting to be applied. StartNewStream promotes it to _currentConfig and
        /// clears it, so changes only take effect at the next stream start.
        /// </summary>
        private Interfaces.IAudioVideoRecorderConfig _newConfig;

        private Interfaces.IVideoRecordingScreenCapture _captureSource;
        private Interfaces.IVideoRecordingLogger _logger;

        /// <summary>
        /// Milliseconds between frame captures, and so the WaitAny timeout. It is 1000 while idle
        /// and is reset from the frame rate whenever video starts.
        /// </summary>
        private int _ThreadFPSTimeOut;

        // Recording Output COmposers
        private Interfaces.IVideoRecordingComposer Y4M;             // streaming composer for Y4M
        private Interfaces.IAudioRecordingComposer _audioRecordingComposer;         // streaming composer for Wav

        // External Audio Recorder
        private AC.Interfaces.IAudioStreamSession _audiosession;


        // boolean control so that we can start new streams
        private bool _recordingVideoOn;
        private bool _recordingAudioOn;
        /// <summary>
        /// Frame size seen when the stream started; Run compares it with the capture source to
        /// detect a resolution change.
        /// </summary>
        private int _lastFrameWidth;
        private int _lastFrameHeight;

        private Interfaces.IAudioVideoRecorderInternalEventDispatch _eventDispatcher;

        public bool Running { get; set; }
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public int FramesPerSecond { get; set; }
        public string OutputDirectory { get; set; }
        public string OutputFileNameSuffix { get; set; }
        public string CurrentOutputWebM { get; private set; }
        public bool IsVideoRecording { get { return _recordingVideoOn; } }
        public bool IsAudioRecording { get { return _recordingAudioOn; }  }

        /// <summary>
        /// Only IsInitialised and AudioDriver are used here; this class never calls Initialise on
        /// the instance.
        /// </summary>
        private AC.Interfaces.IAudioManager _audioManager = AM.AudioManager.AudioManagerInstance();


        public AVRRecordingThread(
            EventWaitHandle aInitCompleteEvent, 
            EventWaitHandle aQuitEvent, 
            EventWaitHandle aShutdownEvent, 
            Interfaces.IVideoRecordingScreenCapture captureSource, 
            Interfaces.IVideoRecordingLogger logger,
            Interfaces.IAudioVideoRecorderInternalEventDispatch eventDispatcher) 
        {
            Running = false;
            
            _initCompleteEvent = aInitCompleteEvent;
            _ShutdownEvent = aShutdownEvent;

            _quitEvent = aQuitEvent;

            _messageQueue = new ConcurrentQueue<int>();
            _MessageInQueueEvent = new ManualResetEvent(false);
            // The order matters: quit must stay at index QUITEVENT and the message event at
            // MESSAGEEVENT.
            _waitHandles = new EventWaitHandle[2] { _quitEvent, _MessageInQueueEvent };

            _ThreadFPSTimeOut = 1000;
            _recordingVideoOn = false;
            _captureSource = captureSource;

            _logger = logger;

            _eventDispatcher = eventDispatcher;
        }



        /// <summary>
        /// Dispatches only when a dispatcher was supplied; a null dispatcher silently drops the
        /// event.
        /// </summary>
        private void RaiseEvent(Interfaces.AudioVideoRecorderEventType aType, string aMessage, string aOutputFileName)
        {
            if (_eventDispatcher != null)
            {
                _eventDispatcher.DispatchEvent(new Interfaces.AudioVideoRecorderEventArgs(aType, aMessage, aOutputFileName));
            }
        }

        public void UpdateConfiguration(Interfaces.IAudioVideoRecorderConfig configuration)
        {
            // A null configuration is ignored, so any earlier pending configuration stays in
            // place.
            if(configuration != null)
            {
                _newConfig = configuration.Duplicate();
            }
        }

        public void DoStartUp()
        {

        }


        public void Run()
        {
            try
            {
                DoStartUp();
                // Set before the loop, so the creator stops waiting even though no stream is open
                // yet.
                _initCompleteEvent.Set();

                int wakeUpTime = _ThreadFPSTimeOut;

                for (;;)
                {
                    // When both handles are signalled, WaitAny returns the lowest index, so quit
                    // wins over a queued message.
                    int waitResult = WaitHandle.WaitAny(this._waitHandles, wakeUpTime);

                    if (waitResult == WaitHandle.WaitTimeout)
                    {
                        // We timed out -> either doing nothing or we are recording. Capture Frame

                        try
                        {
                            // Frames are captured only while a video stream is active; otherwise
                            // the loop just polls at the interval.
                            if (Y4M != null && _recordingVideoOn)
                            {
                                // if multiple files are eing generated then check duration..
                                if (_currentConfig.RecordingFileCreationMode == RecordingFileCreationMode.MultipleFiles)
                                {
                                    // Example: 60 s segments at 10 fps start the counter at 600.
                                    // After 601 successful captures it reaches -1, and the next
                                    // tick closes the file and opens a new one.
                                    if (_recordingFrameToCapture < 0)
                                    {
                                        StopCurrentStream();
                                        StartNewStream();
                                    }
                                }


                                DateTime starttimer = DateTime.Now;

                                // new lines added to ensure that if rsolution of captured fram changes, then recording is triggered
                                // if we do have a frame dimension change - then if proper /compatible then restart recording with new width and height
                                if (_lastFrameHeight != _captureSource.CaptureFrameHeight ||
                                    _lastFrameWidth != _captureSource.CaptureFrameWidth
                                    )
                                {
                                    StopCurrentStream();
                                    StartNewStream();
                                }

                                try
                                {
                                    Y4M.CaptureFrame();
                                    // Decremented only when CaptureFrame did not throw, so failed
                                    // captures do not count toward the segment length.
                                    _recordingFrameToCapture--;
                                }
                                catch (Exception ex)
                                {
                                    this._logger.Error("VIDEO: Exception Capturing Frame.", ex);
                                }

                                double nTimeDelta = (DateTime.Now - starttimer).TotalMilliseconds;

                                // Subtracts the capture time from the interval so frames keep
                                // their spacing. Example: a 66 ms interval with a 20 ms capture
                                // waits 46 ms; a 90 ms capture gives a negative value, which is
                                // clamped to 0.
                                wakeUpTime = _ThreadFPSTimeOut - (int)nTimeDelta;
                                if (wakeUpTime < 0)
                                    wakeUpTime = 0;
                            }
                            else
                                wakeUpTime = _ThreadFPSTimeOut;
                        }
                        catch (Exception ex)
                        {
                            this._logger.Error("VIDEO: Frame Capture Error in Video Recorder", ex);
                        }
                    }
                    else if (waitResult == MESSAGEEVENT)
                    {
                        // message in the queue - reset event.
                        _MessageInQueueEvent.Reset();

                        int aMessage;
                        if(_messageQueue.TryDequeue(out aMessage))
                        {
                            try
                            {
                                DoProcessMessage(aMessage);
                            }
                            catch(Exception ex)
                            {
                                _logger.Error(string.Format("VIDEO: Error processing message: {0}", aMessage), ex);
                            }
                        }

                        // Re-arms the event while messages remain, so each iteration handles one
                        // message and quit can be checked between messages.
                        if (_messageQueue.Count > 0)
                            _MessageInQueueEvent.Set();
                    }


                    // A separate if rather than an else branch; it matches only WaitAny index 0,
                    // the quit handle.
                    if (waitResult == QUITEVENT)
                    {
                        // we are quiting...
                        try
                        {
                            DoShutDown();
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("VIDEO: Exception during shutdown.", ex);
                        }
                        break;
                    }
                }

            }
            catch (System.Exception ex)
            {
                _logger.Error("VIDEO: Background Thread Exception", ex);
            }

            // Outside the try so that StopThread's unbounded wait ends even when the loop exits
            // through an exception.
            _ShutdownEvent.Set();
        }


        public void PostMessage(int aMessage)
        {
            // Enqueue comes first so that the woken thread always finds the message.
            _messageQueue.Enqueue(aMessage);
            _MessageInQueueEvent.Set();
        }

        //callback func returned to audio manager..
        public AC.Interfaces.CaptureFuncResult HandleAudioRecordingCallBack(AC.Interfaces.IAudioPacket AudioPacket)
        {
            // Packets arriving while no composer exists, such as after a stop, are dropped.
            // Success is returned in every case.
            if (_audioRecordingComposer != null)
            {
                _audioRecordingComposer.AddPCMSample(AudioPacket.PCMBuffer, AudioPacket.PCMBuffer.Length);
            }

            return AC.Interfaces.CaptureFuncResult.Success;
        }

        public void StartNewStream()
        {
            // Promotes the pending configuration. With nothing pending, the previous
            // _currentConfig is reused, as in a rotation or resize restart.
            if (_newConfig != null)
            {
                _currentConfig = _newConfig;
                _newConfig = null;
            }


            if (!this.IsVideoRecording)
            {
                // Integer milliseconds per frame rather than a frame count, for example 1000 / 15
                // = 66. This line is outside the try, so a zero rate or a null configuration
                // throws out of StartNewStream; under Run that lands in the message handler's
                // catch.
                FramesPerSecond = 1000 / _currentConfig.VideoTargetFrameRate;
                _ThreadFPSTimeOut = FramesPerSecond;

                _logger.Info("Enter >> StartNewStream:VideoRecording");


                try
                {
                    _captureSource.CaptureFrameScalingDivisor = _currentConfig.VideoFrameScaling;

                    IVideoRecordingPipe outPipe;
                    // The name is directory + platform separator + prefix + "_" + local time as
                    // yyyyMMdd_HHmmss + a suffix: _vt1 for webm, _vt2 otherwise. On platforms
                    // other than Windows, macOS and Linux it stays empty.
                    string outputFileName = "";
                    if (_currentConfig.VideoOutputType == VideoRecordingOutputType.webm)
                    {
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            outputFileName = _currentConfig.AudioVideoOutputDirectory + "\\" + _currentConfig.AudioVideoOutputPrefix + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_vt1";
                        }
                        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        {
                            outputFileName = _currentConfig.AudioVideoOutputDirectory + "/" + _currentConfig.AudioVideoOutputPrefix + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_vt1";
                        }

                        // The webm branch streams through the external VPX encoder at VPXFilePath;
                        // the other branch writes the composer's output straight to a file.
                        outPipe = new Pipes.VideoRecordingPipe_VPXENC(_currentConfig.VPXFilePath, outputFileName, _logger, DateTime.UtcNow);
                    }
                    else
                    {
                        // Else make Y4M..
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            outputFileName = _currentConfig.AudioVideoOutputDirectory + "\\" + _currentConfig.AudioVideoOutputPrefix + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_vt2";
                        }
                        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        {
                            outputFileName = _currentConfig.AudioVideoOutputDirectory + "/" + _currentConfig.AudioVideoOutputPrefix + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_vt2";
                        }


                        outPipe = new Pipes.VideoRecordingPipe_FileStream(outputFileName, _logger, DateTime.UtcNow);
                    }

                    Y4M = new Composer.VideoRecorderComposerY4M(_captureSource, outPipe, _currentConfig.VideoTargetFrameRate, _logger);

                    // On failure the composer is discarded and _recordingVideoOn stays false, so
                    // Run skips capture and a later start message can try again.
                    if (!Y4M.InitialiseRecording())
                    {
                        Y4M = null;
                        outPipe = null;
                        _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                            AudioVideoRecorderEventType.VideoRecordingError, "Error Occured Starting Recording - underlying stream failed to initialse", outputFileName));
                     }
                    else
                    {
                        _lastFrameHeight = _captureSource.CaptureFrameHeight;
                        _lastFrameWidth = _captureSource.CaptureFrameWidth;

                        this._recordingStartTime = DateTime.UtcNow;
                        // Segment length in frames is whole seconds times frame rate, with the
                        // fraction dropped. For example, 90.5 s at 10 fps gives 900.
                        this._recordingFrameToCapture = ((int)_currentConfig.RecordingFileCreationDuration.TotalSeconds) * _currentConfig.VideoTargetFrameRate;
                        this._recordingVideoOn = true;

                        _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                            AudioVideoRecorderEventType.VideoRecordingStarted, "[VIDEO] Recording Started.", outputFileName));
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("VIDEO: Stream Start Exception", ex);
                    _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                       AudioVideoRecorderEventType.VideoRecordingError, "[VIDEO] Exception Occured Starting Recording - " + ex.Message, ""));
                }

                _logger.Info("Exit << StartNewStream:VideoRecording");

            }


            // Audio runs only if the audio manager initialised; otherwise the video-only stream
            // continues without an error event.
            if (!this.IsAudioRecording && _audioManager.IsInitialised)
            {
                _logger.Info("Enter >> StartNewStream:AudioRecording");

                try
                {
                    // Audio needs at least one of default input or default output capture enabled
                    // in the configuration.
                    if (_currentConfig.AudioCaptureDefaultInput || _currentConfig.AudioCaptureDefaultOutput)
                    {
                        // need an output pipe - to take packets of raw data
                        IVideoRecordingPipe outAudioPipe = null;
                        string outputFileName = "";
                        if (_currentConfig.AudioOutputType == AudioRecordingOutputType.OggOpus)
                        {
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                            {
                                outputFileName = _currentConfig.AudioVideoOutputDirectory + "\\" + _currentConfig.AudioVideoOutputPrefix + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_at1";
                            }
                            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                            {
                                outputFileName = _currentConfig.AudioVideoOutputDirectory + "/" + _currentConfig.AudioVideoOutputPrefix + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_at1";
                            }

                            outAudioPipe = new Pipes.VideoRecordingPipe_FileStream(outputFileName, _logger, DateTime.UtcNow);
                        }
                        else if (_currentConfig.AudioOutputType == AudioRecordingOutputType.Wav)
                        {
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                            {
                                outputFileName = _currentConfig.AudioVideoOutputDirectory + "\\" + _currentConfig.AudioVideoOutputPrefix + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_at2";
                            }
                            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                            {
                                outputFileName = _currentConfig.AudioVideoOutputDirectory + "/" + _currentConfig.AudioVideoOutputPrefix + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_at2";
                            }

                            outAudioPipe = new Pipes.VideoRecordingPipe_FileStream(outputFileName, _logger, DateTime.UtcNow);
                        }

                        // The pipe stays null when the output type is neither OggOpus nor Wav.
                        if (outAudioPipe == null)
                        {
                            _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                                AudioVideoRecorderEventType.AudioRecordingError, "Error Occured Starting Audio Recording - cannot create audio capture sessions " + _audiosession.CaptureError.ToString(), outputFileName));
                        }

                        // Create an output composer - to take raw data and compose into whatever we define..
                        // This wil be the Ogg Muxer operating on Opus audio
                        _audioRecordingComposer = new Composer.AudioRecorderComposerOpus(outAudioPipe, _currentConfig.AudioSampleRateKhz, _currentConfig.AudioChannels, _currentConfig.AudioBitsPerSample, 20, _logger);

                        // Create audio capture session using our audio manager..
                        AC.Interfaces.IAudioCaptureConfig captureConfig = _audioManager.AudioDriver.CreateAudioCaptureConfig();

                        captureConfig.CaptureDefaultOutput = _currentConfig.AudioCaptureDefaultOutput;
                        captureConfig.CaptureDefaultInput = _currentConfig.AudioCaptureDefaultInput;
                        // Captured packets reach the composer through
                        // HandleAudioRecordingCallBack.
                        captureConfig.CallBackFunc = HandleAudioRecordingCallBack;
                        captureConfig.AudioOutputChannels = _currentConfig.AudioChannels;
                        captureConfig.AudioOutputSampleRate = _currentConfig.AudioSampleRateKhz;
                        captureConfig.RecordingOutputPath = _currentConfig.AudioVideoOutputDirectory;
                        captureConfig.DebugMode = _currentConfig.EnableDebugMode;

                        _audiosession = _audioManager.AudioDriver.CreateAudioCaptureSession(captureConfig);
                        // A session with an error is disposed and all audio references are
                        // cleared, so _recordingAudioOn stays false and no stop is needed.
                        if (_audiosession.HasError)
                        {
                            string audioError = _audiosession.CaptureError.ToString();
                            _audiosession.Dispose();
                            _audiosession = null;
                            _audioRecordingComposer = null;
                            outAudioPipe = null;

                            _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                                AudioVideoRecorderEventType.AudioRecordingError, "Error Occured Starting Audio Recording - cannot create audio capture sessions " + audioError, outputFileName));
                        }
                        else
                        {
                            // need to start the composer.
                            if (_audioRecordingComposer.InitialiseRecording())
                            {
                                this._recordingAudioOn = true;
                                _audioManager.AudioDriver.StartAudioCaptureSession(_audiosession);

                                _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                                    AudioVideoRecorderEventType.AudioRecordingStarted, "[AUDIO] Recording Started.", outputFileName));
                            }
                            else
                            {
                                _audioRecordingComposer = null;
                                outAudioPipe = null;
                                _audiosession.Dispose();
                                _audiosession = null;

                                _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                                    AudioVideoRecorderEventType.AudioRecordingError, "Error Occured Starting Audio Composing- Output Pipe could not be initialised", outputFileName));
                            }
                        }
                    }
                    else
                        this._logger.Info("[AUDIO]: Audio recording not enabled");
                }
                catch (Exception ex)
                {
                    _logger.Error("[AUDIO]: Stream Start Exception", ex);
                    _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                       AudioVideoRecorderEventType.AudioRecordingError, "[AUDIO] Exception Occured Starting Recording - " + ex.Message, ""));
                }

                _logger.Info("Exit << StartNewStream:Audio");
            }
        }


        /// <summary>
        /// Finishes the active video and audio outputs and dispatches stopped events. It returns
        /// early when neither is recording. Muxing happens only when audio was recording and both
        /// output names are known; a video segment with zero frames ends the method before any mux
        /// event.
        /// </summary>
        public void StopCurrentStream()
        {
            bool stopSuccess = true;

            string videoFileName = "";
            string audioFileName = "";
            System.DateTime? streamStart;
            long framesWritten;

            // video has a timed element on duration - dependent on dial and config
            // audio does not.
            // if either stop external to this then we need to handle that.

            streamStart = Y4M?.StreemStartTime;
            framesWritten = Y4M != null ? Y4M.FramesWritten : 0;

            _logger.Info("Enter >> StopCurrentStream");

            // video 
            if (_recordingVideoOn)
            {
                try
                {
                    videoFileName = Y4M.OutputFileName;

                    // The flag is cleared before FinishRecording, so Run's next tick no longer
                    // treats the stream as live.
                    _recordingVideoOn = false;
                    Y4M.FinishRecording();

                    Y4M = null;

                    _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                        AudioVideoRecorderEventType.VideoRecordingStopped, "[VIDEO] Recording Stopped.", videoFileName, streamStart));
                }
                catch (Exception ex)
                {
                    this._logger.Error("VIDEO: Exception stopping current stream", ex);
                }
           }
            else
            {
                // Without video recording the stop is skipped unless audio is still recording.
                if (!_recordingAudioOn)
                    return;
            }

            // audio.
            if (_recordingAudioOn)
            {
                try
                {
                    // The driver session is ended only when it exists and reported no error.
                    if(_audiosession != null && !_audiosession.HasError)
                    {
                        _audioManager.AudioDriver.EndAudioCaptureSession( _audiosession );
                    }

                    if(_audioRecordingComposer != null)
                    {
                        audioFileName = _audioRecordingComposer.OutputFileName;

                        _audioRecordingComposer.FinishRecording();
                        _audioRecordingComposer = null;
                    }

                    this._recordingAudioOn = false;
                    _audiosession = null;

                    _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                        AudioVideoRecorderEventType.AudioRecordingStopped, "[AUDIO] Recording Stopped.", audioFileName));
                }
                catch (Exception ex)
                {
                    this._logger.Error("AUDIO: Exception stopping current stream", ex);
                }
            }
            else
            {
                // With no audio stream, stopSuccess is false, which rules out muxing and leads to
                // the "not required" event.
                stopSuccess = false;
            }


            // A named video file with zero frames written is logged and not announced through any
            // mux event.
            if (!string.IsNullOrWhiteSpace(videoFileName) && ( framesWritten == 0)) {
                _logger.Error("VIDEO: Segment captured no frames, so it is not published. File: " + videoFileName, null);
                _logger.Info("Exit << StopCurrentStream");
                return;
            }

            if (stopSuccess && !string.IsNullOrWhiteSpace(videoFileName) && !string.IsNullOrWhiteSpace(audioFileName))
            {
                // The muxed file sits beside the video file with "AV_" prefixed. For example,
                // /out/rec_X_vt1 becomes /out/AV_rec_X_vt1.
                string outputMuxFileName = Path.Combine(Path.GetDirectoryName(videoFileName), "AV_" + Path.GetFileName(videoFileName));

                _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                   AudioVideoRecorderEventType.MuxStarted, "[MUX] Starting Mux.", outputMuxFileName, streamStart));

                // On mux failure no further event is sent after MuxStarted.
                if (this.PerformTrackMuxing(videoFileName, audioFileName, outputMuxFileName))
                {
                    _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                        AudioVideoRecorderEventType.MuxStopped, "[MUX] Mux Completed.", outputMuxFileName, streamStart));
                }
            } else
            {
                // The file name may be empty here when only audio was recording.
                _eventDispatcher.DispatchEvent(new AudioVideoRecorderEventArgs(
                    AudioVideoRecorderEventType.MuxStopped, "[MUX] Mux not required.", videoFileName, streamStart));
            }

  
            _logger.Info("Exit << StopCurrentStream");


        }

        /// <summary>
        /// Runs the external merge command at MUXFilePath to combine the two tracks into
        /// OutputMuxFileName. It returns false only when the command fails, and then leaves the
        /// inputs in place. On success the inputs may be deleted.
        /// </summary>
        private bool PerformTrackMuxing(string VideoInputName, string AudioInputName, string OutputMuxFileName)
        {
            ExternalCommands.ExtCommand_MKVMerge muxCmd = new ExternalCommands.ExtCommand_MKVMerge(
                _currentConfig.MUXFilePath, VideoInputName, AudioInputName, OutputMuxFileName, _logger);

            if( ! muxCmd.ExecuteCommand())
            {
                return false;
            } else
            {
                if (_currentConfig.DeleteMuxInputFiles)
                {
                    // Each delete is attempted and logged separately, so a failure on the video
                    // file still lets the audio file be removed; the result stays true.
                    try
                    {
                        File.Delete(VideoInputName);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Exception deleting mux video input file: " + VideoInputName, ex);
                    }

                    try
                    {
                        File.Delete(AudioInputName);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Exception deleting mux audio input file: " + AudioInputName, ex);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Stops any active stream so outputs are finished before Run exits and signals shutdown.
        /// </summary>
        private void DoShutDown()
        {
            _logger.Info("DoShutDown called");

            StopCurrentStream();
        }

        private void DoProcessMessage(int aMsg)
        {
            // Only start and stop are handled; any other code, including MSG_SHUTDOWN, is ignored.
            switch(aMsg)
            {
                case (MSG_STARTRECORDING):
                    StartNewStream();
                    break;

                case (MSG_STOPRECORDING):
                    StopCurrentStream();
                    break;
            }
        }

    }       // class
}           //namspace
