namespace EvnerexAudioRecorderCore.Interfaces
{
    /// <summary>
    /// One packet of captured audio.
    /// </summary>
    public interface IAudioPacket
    {
        /// <summary>
        /// 16 bit little-endian interleaved PCM samples.
        /// </summary>
        byte[] PCMBuffer { get; }
    }
}
