using System;
using System.Linq;


using GallaVik.Interfaces;
using System.IO;


namespace GallaVik.Composer
{
    /// <summary>
    /// Provides a class that works with a screen capture source to compose
    /// an Y4M format file.
    /// </summary>
    internal class VideoRecorderComposerY4M : IVideoRecordingComposer
    {

        /// <summary>
        /// Writes captured frames as an uncompressed Y4M stream. The single file header is written
        /// lazily, because the frame size is only known once the first frame has been captured.
        /// </summary>
        private IVideoRecordingScreenCapture _captureSource;
        private IVideoRecordingPipe _outputpipe;
        private IVideoRecordingLogger _logger;

        private int _targetFrameRate;
        /// <summary>
        /// Set back to false on each successful InitialiseRecording, so that a reopened pipe gets a
        /// fresh header.
        /// </summary>
        private bool _headerWritten;

        /// <summary>
        /// File name and path to the generated video file
        /// </summary>
        public string OutputFileName 
        { 
            get
            {
                if (_outputpipe != null)
                {
                    return _outputpipe.OutputFileName;
                }
                return string.Empty;
            }

        }


        /// <summary>
        /// Date and time the video stream was started
        /// </summary>
        public DateTime? StreemStartTime
        {
            get
            {
                if (_outputpipe != null)
                {
                    return _outputpipe.StartTime;
                }
                return null;
            }

        }

        
        /// <summary>
        /// The number of frames written to the video file during the capture process.
        /// </summary>
        public long FramesWritten { get; private set; }


        /// <summary>
        /// constructs a new videorecorderY4M instance.
        /// </summary>
        /// <param name="ScreenCaptureSource">The class instance that provides the screen capture source for the video file.</param>
        /// <param name="OutputPipe">Defines where the video recording data is output to.</param>
        /// <param name="TargetFrameRate">The number of frames per second the output file should be saved at..</param>
        /// <param name="logger">The logger class to receieve diagnostic information about progress of video file capture</param>
        public VideoRecorderComposerY4M(IVideoRecordingScreenCapture ScreenCaptureSource, IVideoRecordingPipe OutputPipe ,int TargetFrameRate, IVideoRecordingLogger logger)
        {
            _captureSource = ScreenCaptureSource;
            _outputpipe = OutputPipe;
            _logger = logger;
            _targetFrameRate = TargetFrameRate;
            

        }

        /// <summary>
        /// Starts the capture operation by opening the output file
        /// </summary>
        /// <returns></returns>
        public bool InitialiseRecording()
        {
            FramesWritten = 0;

            if (_outputpipe != null)
            {
                if ((!_outputpipe.IsOpen) && (_captureSource != null))
                {
                    if (_outputpipe.OpenPipe())
                    {
                        //We'll write headers on the first capture frame as we need
                        //to know the frame size
                        _headerWritten = false;

                        return true;
                    }
                    else
                    {
                        if (_logger != null)
                        {
                            _logger.Error("Y4M: Unable to open output pipe", null);

                        }

                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Closes the capture operation by closing the output file
        /// </summary>
        /// <returns></returns>
        public bool FinishRecording()
        {
            if (_outputpipe != null)
            {
                return _outputpipe.ClosePipe();
            }

            return false;
        }

        public void WriteY4MHeader(IVideoRecordingFrame_YCbCr frame)
        {
            if (_outputpipe != null)
            {
                if (_outputpipe.IsOpen)
                {
                    if (frame != null)
                    {
                        string flagchroma = frame.ChromaFormat == ChromaSubsampling.C420 ? "420jpeg" : "444";
                        // The frame rate written is whole frames per second, for example 1 gives
                        // F1:1. Frame dimensions come from the first frame only, so later frames
                        // must keep the same size.
                        string header = $"YUV4MPEG2 W{frame.FrameWidth} H{frame.FrameHeight} F{_targetFrameRate}:1 Ip A1:1 C{flagchroma}\n";
                        _outputpipe.WriteStream.Write(header);
                    }
                }
            }

        }

        /// <summary>
        /// Captures the current video frame image from the Capture source.
        /// </summary>
        public void CaptureFrame()
        {
            if (_captureSource != null)
            {
                if (_outputpipe != null)
                {
                    
                    if (_outputpipe.IsOpen)
                    {
                        using (IVideoRecordingFrame_YCbCr videoFrame = _captureSource.CaptureFrame())
                        {
                            // A null capture writes nothing, and FramesWritten is left unchanged.
                            if (videoFrame == null) return;

                            if (!_headerWritten)
                            {
                                //Write first frame header information
                                WriteY4MHeader(videoFrame);
                                _headerWritten=true;
                                

                            }

                                //Write subsequent frame data
                                // write frame header and data
                                
                                _outputpipe.WriteStream.Write("FRAME\n");
                                // The flush makes sure the header and the FRAME marker text are
                                // written before the raw plane bytes go to the base stream.
                                _outputpipe.WriteStream.Flush();


                                _outputpipe.WriteStream.BaseStream.Write(videoFrame.YPlane, 0, videoFrame.YPlane.Length);
                                _outputpipe.WriteStream.BaseStream.Write(videoFrame.CbPlane, 0, videoFrame.CbPlane.Length);
                                _outputpipe.WriteStream.BaseStream.Write(videoFrame.CrPlane, 0, videoFrame.CrPlane.Length);

                                // This counts only frames whose data was written, not capture
                                // attempts.
                                FramesWritten++;
                            
                        }
                    }
                    

                }
            }
        }


    }
}
