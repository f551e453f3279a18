using System;
using GallaVik.Interfaces;

namespace GallaVik.Tests
{
    /// <summary>
    /// Screen capture for the tests: 4:2:0 frames of the given size (divided by the scaling the
    /// recorder sets) whose brightness steps up from frame to frame.
    /// </summary>
    public class TestCapture : IVideoRecordingScreenCapture
    {
        private readonly int _width;
        private readonly int _height;
        private byte _luma;

        public TestCapture(int width, int height)
        {
            _width = width;
            _height = height;
        }

        /// <summary>
        /// The recorder's divisor shrinks the frame, for example 320 / 2 = 160.
        /// </summary>
        public int CaptureFrameWidth => _width / CaptureFrameScalingDivisor;
        public int CaptureFrameHeight => _height / CaptureFrameScalingDivisor;
        public int CaptureFrameScalingDivisor { get; set; } = 1;

        public IVideoRecordingFrame_YCbCr CaptureFrame()
        {
            // The byte wraps past 255: the values go 20, 40, … 240, then 260 − 256 = 4.
            _luma += 20;
            return new TestFrame(CaptureFrameWidth, CaptureFrameHeight, _luma);
        }
    }

    public sealed class TestFrame : IVideoRecordingFrame_YCbCr
    {
        public TestFrame(int width, int height, byte luma)
        {
            FrameWidth = width;
            FrameHeight = height;
            // In 4:2:0 each chroma plane is a quarter of the luma plane: 64×48 gives 3072 luma
            // bytes and 768 bytes per chroma plane.
            YPlane = new byte[width * height];
            Array.Fill(YPlane, luma);
            CbPlane = new byte[width * height / 4];
            // 128 is the neutral chroma value, so the frames are grey at the given brightness.
            Array.Fill(CbPlane, (byte)128);
            // A separate copy, so Cb and Cr never share one array.
            CrPlane = (byte[])CbPlane.Clone();
        }

        public int FrameCaptureMS => 0;
        public int FrameWidth { get; }
        public int FrameHeight { get; }
        public ChromaSubsampling ChromaFormat => ChromaSubsampling.C420;
        public int ChromaWidth => FrameWidth / 2;
        public int ChromaHeight => FrameHeight / 2;
        public byte[] YPlane { get; }
        public byte[] CbPlane { get; }
        public byte[] CrPlane { get; }

        public void Dispose()
        {
        }
    }
}
