using System.Linq;

namespace GallaVik.Interfaces
{
    /// <summary>
    /// Types of recording output that can be created from the Audio Video Recorder.
    /// </summary>
    public enum AudioRecordingOutputType
    {
        /// <summary>
        /// Audio Wave PCM Format
        /// </summary>
        Wav, 
        /// <summary>
        /// Audio Ogg Opus Format
        /// </summary>
        OggOpus
    }


}
