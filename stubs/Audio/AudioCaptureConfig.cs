// Stand-in for the platform audio driver's capture configuration.
using EvnerexAudioRecorderCore.Interfaces;

namespace EvnerexWindowsAudio
{
    public class AudioCaptureConfig : IAudioCaptureConfig
    {
        public bool CaptureDefaultInput { get; set; }
        public bool CaptureDefaultOutput { get; set; }
        public CallBackFunc CallBackFunc { get; set; }
        public int AudioOutputChannels { get; set; } = 2;
        public int AudioOutputSampleRate { get; set; } = 16000;
        public string RecordingOutputPath { get; set; }
        public bool DebugMode { get; set; }
    }
}
