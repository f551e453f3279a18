namespace EvnerexAudioRecorderCore.Interfaces
{
    /// <summary>
    /// Encodes one frame of PCM into one Opus packet.
    /// </summary>
    public interface IOpusEncoder
    {
        /// <summary>
        /// Encode one frame (2.5 to 60 ms) of 16 bit little-endian interleaved PCM.
        /// </summary>
        /// <param name="PCMFrame">The PCM frame</param>
        /// <param name="PCMFrameLength">The number of bytes of PCMFrame to encode</param>
        /// <param name="OpusPacket">Receives the Opus packet</param>
        /// <param name="OpusPacketMaxLength">The most bytes the packet may take</param>
        /// <returns>The length of the Opus packet in bytes</returns>
        int Encode(byte[] PCMFrame, int PCMFrameLength, byte[] OpusPacket, int OpusPacketMaxLength);
    }
}
