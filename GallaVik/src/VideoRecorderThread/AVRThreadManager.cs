/*
 * Owns the background recording thread and exposes the public recorder interface over it. The
 * constructor initialises the audio manager, creates the thread and waits briefly for its start-up
 * signal. Start and stop requests become queued messages, and StopThread sets the quit event and
 * blocks until the thread signals shutdown. Events from the recording thread come back through
 * DispatchEvent, which invokes each subscriber on the thread pool.
 */
using System;
using System.Threading;
using GallaVik.Logging;

using AC = EvnerexAudioRecorderCore;
using AM = JalviLix;


namespace GallaVik.VideoRecorderThread
{
    public class AVRThreadManager : Interfaces.IAudioVideoRecorder, IDisposable, Interfaces.IAudioVideoRecorderInternalEventDispatch
    {
        /// <summary>
        /// Lifecycle state. StartThread proceeds only from Stopped, and the start, stop and query
        /// methods act only when it is Started.
        /// </summary>
        private CaptureThreadStatus _status;

        private Interfaces.IVideoRecordingScreenCapture _captureSource;
        private Thread _threadWrapper;

        private AVRRecordingThread _ScreenRecordingThread;

        private ManualResetEvent _InitDoneEvent;

        private ManualResetEvent _ShutDownDoneEvent;

        private ManualResetEvent _QuitEvent;

        public bool IsRecording
        {
            get
            {
                // Reports only the video flag, so a session recording audio alone reads as not
                // recording.
                if (this._status == CaptureThreadStatus.Started)
                {
                    return _ScreenRecordingThread.IsVideoRecording;
                }
                else
                    return false;
            }
        }

        private bool disposedValue;

        private VideoRecorderLogWrapper _logger;

        private AC.Interfaces.IAudioManager _audioManager = AM.AudioManager.AudioManagerInstance();

        public AVRThreadManager( Interfaces.IVideoRecordingScreenCapture captureSource, VideoRecorderLogWrapper logger)
        {
            _InitDoneEvent = new ManualResetEvent(false);
            _ShutDownDoneEvent = new ManualResetEvent(false);
            _QuitEvent = new ManualResetEvent(false);

            if (captureSource == null)
            {
                throw new System.ArgumentNullException("captureSource", "Capture Source cannot be null.");
            }

            _captureSource = captureSource;
            _logger = logger;

            // A failed initialise is only logged; the recording thread then sees IsInitialised as
            // false and records video only.
            if(!_audioManager.Initialise(logger))
            {
                _logger.Info("Audio Capture is not available");
            }
            
            // The thread starts inside the constructor, so a new instance can accept start
            // requests right away.
            StartThread();
        }

        private bool StartThread()
        {
            if (_status == CaptureThreadStatus.Stopped)
            {
                _status = CaptureThreadStatus.Starting;
                _InitDoneEvent.Reset();
                _ShutDownDoneEvent.Reset();
                _QuitEvent.Reset();

                // The manager passes itself as the event dispatcher, so thread events reach
                // AudioVideoRecorderEvents.
                _ScreenRecordingThread = new AVRRecordingThread(_InitDoneEvent, _QuitEvent, _ShutDownDoneEvent, _captureSource, _logger, this);
                _threadWrapper = new Thread(_ScreenRecordingThread.Run);
                _threadWrapper.Priority = ThreadPriority.BelowNormal;
                _threadWrapper.Start();

                // Waits at most 5000 ms for the start-up signal; the status is set to Started on
                // either outcome.
                bool result = WaitHandle.WaitAll(new ManualResetEvent[] { (_InitDoneEvent) }, (1000*5) );
                
                _status = CaptureThreadStatus.Started;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Sets the quit event and waits with no timeout for the thread's shutdown signal. That
        /// signal is set at the end of Run, even after an exception. When not Started it does
        /// nothing, and it returns true either way.
        /// </summary>
        public bool StopThread()
        {
            if (this._status == CaptureThreadStatus.Started)
            {
                this._status = CaptureThreadStatus.Stopping;

                if (_ScreenRecordingThread != null)
                {
                    _QuitEvent.Set();

                    // wait for thread to exit in an orderly manner.
                    WaitHandle.WaitAll(new ManualResetEvent[] { (this._ShutDownDoneEvent) });

                    this._threadWrapper = null;
                    this._ScreenRecordingThread = null;
                }

                this._status = CaptureThreadStatus.Stopped;
                return true;
            }
            else
                return true;
        }


        /// <summary>
        /// Runs once; later calls are no-ops. Only the disposing path stops the thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    StopThread();
                }

                disposedValue = true;
            }
        }


        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Throws on a null configuration or while video is recording. The configuration is stored
        /// as pending and then a start message is queued, so the thread applies it in
        /// StartNewStream. Returns false when the thread is not Started.
        /// </summary>
        public bool StartAudioVideoRecording(Interfaces.IAudioVideoRecorderConfig configuration)
        {
            if (configuration == null)
            {
                throw new System.ArgumentNullException("Configuration", "Configuration cannot be null");
            }

            if (this.IsRecording)
            {
                throw new System.InvalidOperationException("Recording is already started. Stop recording before calling method");
            }


            if (this._status == CaptureThreadStatus.Started)
            {
                if(_logger != null)
                {
                    _logger.EnableDebugMode = configuration.EnableDebugMode;
                }

                _ScreenRecordingThread.UpdateConfiguration(configuration);
                _ScreenRecordingThread.PostMessage(AVRRecordingThread.MSG_STARTRECORDING);
                return true;
            }

            return false;
        }

        public bool StopAudioVideoRecording()
        {
            if (this._status == CaptureThreadStatus.Started)
            {
                _ScreenRecordingThread.PostMessage(AVRRecordingThread.MSG_STOPRECORDING);
            }

            // The stop is only queued, so this usually still reports true because it reflects the
            // state before the thread processes the message.
            return _ScreenRecordingThread != null && _ScreenRecordingThread.IsVideoRecording;
        }

        public Interfaces.IAudioVideoRecorderConfig CreateConfiguration()
        {
            return new Config.AudioVideoRecorderConfig();
        }

        public bool Shutdown()
        {
            // StopThread blocks until the thread has finished its streams, so the Shutdown event
            // is dispatched after their stop events.
            StopThread();
            DispatchEvent(new Interfaces.AudioVideoRecorderEventArgs(
                Interfaces.AudioVideoRecorderEventType.Shutdown, "AudioVideo Recorder Thread Shutdown", ""));
            return true;
        }

        #region "Internal Event Dispatch"
        public event Interfaces.AudioVideoRecorderEventHandler AudioVideoRecorderEvents;

        /// <summary>
        /// Each subscriber is queued as a separate thread-pool work item with its own copy of the
        /// arguments, and exceptions are swallowed. Subscribers therefore run concurrently, in no
        /// set order, and never on the calling thread.
        /// </summary>
        public void DispatchEvent(Interfaces.AudioVideoRecorderEventArgs Args)
        {
            // Taking the invocation list first fixes the subscriber set for this dispatch, even if
            // handlers are added or removed meanwhile.
            Delegate[] subscribers = AudioVideoRecorderEvents?.GetInvocationList();
            if (subscribers != null)
            {
                foreach (Interfaces.AudioVideoRecorderEventHandler receiver in subscribers)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(x =>
                    {
                        try
                        {
                            receiver(this, new Interfaces.AudioVideoRecorderEventArgs(Args.EventType, Args.Message, Args.OutputFileName, Args.StreemStartTime));
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
            }
        }
        #endregion
    }
}
