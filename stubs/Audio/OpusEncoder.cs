// Stand-in for the platform audio driver's Opus encoder: hands on to Concentus.
using System;
using Concentus.Enums;
using EvnerexAudioRecorderCore.Interfaces;

namespace EvnerexWindowsAudio
{
    public class OpusEncoder : IOpusEncoder
    {
        private readonly Concentus.IOpusEncoder _encoder;
        private readonly int _channels;

        public OpusEncoder(OpusApplicationType applicationType, int sampleRate, int channels)
        {
            // Application_VoIP is the only application type callers use.
            _encoder = Concentus.OpusCodecFactory.CreateEncoder(sampleRate, channels, OpusApplication.OPUS_APPLICATION_VOIP);
            _channels = channels;
        }

        public int Encode(byte[] PCMFrame, int PCMFrameLength, byte[] OpusPacket, int OpusPacketMaxLength)
        {
            // 16 bit little-endian interleaved samples; the frame size is counted per channel.
            short[] samples = new short[PCMFrameLength / 2];
            Buffer.BlockCopy(PCMFrame, 0, samples, 0, samples.Length * 2);
            return _encoder.Encode(samples, samples.Length / _channels, OpusPacket, OpusPacketMaxLength);
        }
    }
}
