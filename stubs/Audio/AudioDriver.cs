// Stand-in for the platform audio driver: capture sessions deliver PCM from a generated signal
// (see AudioStreamSession) and Opus encoding hands on to Concentus.
using EvnerexAudioRecorderCore.Interfaces;

namespace EvnerexWindowsAudio
{
    public class AudioDriver : IAudioDriver
    {
        private readonly IAudioRecorderLogger _logger;

        public AudioDriver(IAudioRecorderLogger logger)
        {
            _logger = logger;
            _logger.Info("Generated-signal audio driver loaded");
        }

        public IAudioCaptureConfig CreateAudioCaptureConfig()
        {
            return new AudioCaptureConfig();
        }

        public IAudioStreamSession CreateAudioCaptureSession(IAudioCaptureConfig config)
        {
            return new AudioStreamSession(config, _logger);
        }

        public void StartAudioCaptureSession(IAudioStreamSession session)
        {
            ((AudioStreamSession)session).Start();
        }

        public void EndAudioCaptureSession(IAudioStreamSession session)
        {
            ((AudioStreamSession)session).Stop();
        }

        public IOpusEncoder CreateOpusEncoder(OpusApplicationType applicationType, int sampleRate, int channels)
        {
            return new OpusEncoder(applicationType, sampleRate, channels);
        }
    }
}
