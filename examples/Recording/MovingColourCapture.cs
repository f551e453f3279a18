using System;
using GallaVik.Interfaces;

namespace Recording.Example
{
    /// <summary>
    /// A screen capture that needs no screen: each frame shows a bar moving across a background
    /// whose colour changes from frame to frame.
    /// </summary>
    public class MovingColourCapture : IVideoRecordingScreenCapture
    {
        private const int ScreenWidth = 640;
        private const int ScreenHeight = 480;
        private readonly DateTime _start = DateTime.UtcNow;
        private int _frameNumber;

        /// <summary>
        /// A divisor of 2 gives 320 x 240 and 3 gives 213 x 160, since integer division drops the
        /// remainder; 0 throws DivideByZeroException.
        /// </summary>
        public int CaptureFrameWidth => ScreenWidth / CaptureFrameScalingDivisor;
        public int CaptureFrameHeight => ScreenHeight / CaptureFrameScalingDivisor;
        public int CaptureFrameScalingDivisor { get; set; } = 1;

        public IVideoRecordingFrame_YCbCr CaptureFrame()
        {
            int width = CaptureFrameWidth;
            int height = CaptureFrameHeight;
            // Post-increment, so the first frame is frame 0.
            int frame = _frameNumber++;
            // The capture time counts milliseconds from when this capture object was created, not
            // wall-clock time.
            var result = new Frame(width, height, (int)(DateTime.UtcNow - _start).TotalMilliseconds);

            // The bar moves 16 pixels a frame and wraps: at width 640, frame 45 gives 720 % 640 =
            // 80. Near the right edge the bar is clipped, not wrapped, because x stops at width.
            int barLeft = frame * 16 % width;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    bool bar = x >= barLeft && x < barLeft + width / 8;
                    // The background stays within 60 to 179, so the bar's 235 (the top of
                    // video-range luma) always stands out.
                    result.YPlane[y * width + x] = (byte)(bar ? 235 : 60 + (x + y + frame * 10) % 120);
                }
            }
            // Chroma is the same across the whole frame, so the hue changes only from frame to
            // frame. 128 ± 80 stays within 48 to 208, so the byte cast never wraps.
            for (int i = 0; i < result.CbPlane.Length; i++)
            {
                result.CbPlane[i] = (byte)(128 + 80 * Math.Sin(frame * 0.7));
                result.CrPlane[i] = (byte)(128 + 80 * Math.Cos(frame * 0.5));
            }
            return result;
        }

        /// <summary>
        /// A 4:2:0 frame: full-size luma, chroma planes half as wide and half as high.
        /// </summary>
        private sealed class Frame : IVideoRecordingFrame_YCbCr
        {
            public Frame(int width, int height, int captureMs)
            {
                FrameWidth = width;
                FrameHeight = height;
                FrameCaptureMS = captureMs;
                YPlane = new byte[width * height];
                CbPlane = new byte[ChromaWidth * ChromaHeight];
                CrPlane = new byte[ChromaWidth * ChromaHeight];
            }

            public int FrameCaptureMS { get; }
            public int FrameWidth { get; }
            public int FrameHeight { get; }
            public ChromaSubsampling ChromaFormat => ChromaSubsampling.C420;
            /// <summary>
            /// Rounds up so an odd size keeps chroma for its last column or row: width 321 gives
            /// 161.
            /// </summary>
            public int ChromaWidth => (FrameWidth + 1) / 2;
            public int ChromaHeight => (FrameHeight + 1) / 2;
            public byte[] YPlane { get; }
            public byte[] CbPlane { get; }
            public byte[] CrPlane { get; }

            public void Dispose()
            {
            }
        }
    }
}
