namespace GallaVik.Interfaces
{
    /// <summary>
    /// A capture source of video frame images
    /// </summary>
    public interface IVideoRecordingScreenCapture
    {

        /// <summary>
        /// Get the width of the frames captured in pixels.
        /// </summary>
        int CaptureFrameWidth { get; }

        /// <summary>
        /// Get the height of the frames captured in pixels.
        /// </summary>
        int CaptureFrameHeight { get; }

        /// <summary>
        /// Controls by how much the captured video frame should be reduced in both width and height. 
        /// reducing the output frame by X1 produces frames half the replicated size captured.
        /// reducing the output frame by X2 produces frames quad the replicated size captured.
        /// This property can be varied dynamically at any point during the capture process but the frame size captured
        /// must not be greater than the display captured, limitting the minimum bandwidth possible for the video file.
        /// 
        /// for example.. at a resolution of 3840x2160 the size of a single captured frame would be 3840x2160x3. setting a scaling divisor
        /// of 2 against this frame would produce a 1920x1080x3 sized video frame, setting a scaling of 4 would produce a 960x540x3 frame
        /// 
        /// To Adjust the frame rate only use the Target Frame Rate property. this is only set once at start of the capture process.
        /// 
        /// </summary>
        int CaptureFrameScalingDivisor { get; set; }

        /// <summary>
        /// Captures the current display as a YCbCr frame. The caller owns the returned frame and
        /// must dispose it. A null return means no frame is available, and the Y4M composer skips
        /// writing anything in that case.
        /// </summary>
        IVideoRecordingFrame_YCbCr CaptureFrame();

    }
}
