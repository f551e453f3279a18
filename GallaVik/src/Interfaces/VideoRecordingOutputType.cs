using System.Linq;

namespace GallaVik.Interfaces
{
    /// <summary>
    /// Types of recording output that can be created from the Video Recorder.
    /// </summary>
    public enum VideoRecordingOutputType
    {
        /// <summary>
        /// WebM video output format.
        /// </summary>
        webm,
        /// <summary>
        /// Y4M Uncompressed average lossless video format (multi-GB per minute of data)
        /// mostly a development testing tool
        /// </summary>
        Y4M
    }


}
