using System;

namespace GallaVik.Interfaces
{
    /// <summary>
    /// A YCbCr Formatted Video Frame
    /// The core video frame interface for all types of video recording
    /// </summary>
    public interface IVideoRecordingFrame_YCbCr : IDisposable
    {
        /// <summary>
        /// The number of Milliseconds the frame was captured
        /// </summary>
        int FrameCaptureMS { get; }

        /// <summary>
        /// The width of the captured frame in pixels
        /// </summary>
        int FrameWidth { get; }

        /// <summary>
        /// The height of the captured frame in pixels
        /// </summary>
        int FrameHeight { get; }

        /// <summary>
        /// The format of chroma subsampling used during YUV conversion
        /// </summary>
        ChromaSubsampling ChromaFormat { get; }

        /// <summary>
        /// The width of the chroma data in pixels
        /// </summary>
        int ChromaWidth { get; }

        /// <summary>
        /// The height of the chroma data in pixels
        /// </summary>
        int ChromaHeight { get; }

        /// <summary>
        /// A single byte array containing the unsigned luma data in raster form with a single pixel per byte
        /// </summary>
        byte[] YPlane { get;  }

        /// <summary>
        /// A single byte array containing the unsigned blue-difference chroma data in raster form with a single pixel per byte
        /// </summary>
        byte[] CbPlane { get; }

        /// <summary>
        /// A single byte array containing the unsigned red-difference chroma data in raster form with a single pixel per byte
        /// </summary>
        byte[] CrPlane { get; }

        
    }


}
