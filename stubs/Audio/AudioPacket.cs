// Stand-in for the platform audio driver's captured packet.
using EvnerexAudioRecorderCore.Interfaces;

namespace EvnerexWindowsAudio
{
    public class AudioPacket : IAudioPacket
    {
        public AudioPacket(byte[] pcmBuffer)
        {
            PCMBuffer = pcmBuffer;
        }

        public byte[] PCMBuffer { get; }
    }
}
