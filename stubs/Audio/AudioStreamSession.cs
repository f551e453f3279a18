// Stand-in for the platform audio driver's capture session: instead of a device it generates a
// signal (a 440 Hz tone for the default input, a 660 Hz tone for the default output, mixed when
// both are captured) and hands it to the callback as 16 bit interleaved PCM at the configured
// rate and channel count, one packet every 100 ms of real time.
using System;
using System.Diagnostics;
using System.Threading;
using EvnerexAudioRecorderCore.Interfaces;

namespace EvnerexWindowsAudio
{
    public class AudioStreamSession : IAudioStreamSession
    {
        private const int PacketMs = 100;
        private const double InputToneHz = 440;
        private const double OutputToneHz = 660;
        private const double ToneAmplitude = 0.25 * short.MaxValue;

        private readonly IAudioCaptureConfig _config;
        private readonly IAudioRecorderLogger _logger;
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private Thread _captureThread;
        private long _samplesGenerated;

        public bool HasError => CaptureError != null;
        public string CaptureError { get; }

        public AudioStreamSession(IAudioCaptureConfig config, IAudioRecorderLogger logger)
        {
            _config = config;
            _logger = logger;

            if (config.CallBackFunc == null)
            {
                CaptureError = "No capture callback set";
            }
            else if (config.AudioOutputChannels < 1 || config.AudioOutputChannels > 2)
            {
                CaptureError = "Unsupported channel count " + config.AudioOutputChannels;
            }
            else if (config.AudioOutputSampleRate < 1000)
            {
                CaptureError = "Unsupported sample rate " + config.AudioOutputSampleRate;
            }
            else if (!config.CaptureDefaultInput && !config.CaptureDefaultOutput)
            {
                CaptureError = "No capture device selected";
            }
        }

        public void Start()
        {
            if (HasError || _captureThread != null)
            {
                return;
            }

            _logger.Info($"Capture started: {_config.AudioOutputSampleRate} Hz, {_config.AudioOutputChannels} channel(s)");
            _captureThread = new Thread(Capture) { IsBackground = true, Name = "Generated audio capture" };
            _captureThread.Start();
        }

        public void Stop()
        {
            if (_captureThread == null)
            {
                return;
            }

            _stopEvent.Set();
            _captureThread.Join();
            _captureThread = null;
            _logger.Info($"Capture stopped after {_samplesGenerated} samples per channel");
        }

        private void Capture()
        {
            Stopwatch clock = Stopwatch.StartNew();
            long packetsDelivered = 0;

            // Each packet is handed over once its 100 ms have passed, timed from the start so
            // that delays do not add up.
            while (!_stopEvent.WaitOne((int)Math.Max(0, (packetsDelivered + 1) * PacketMs - clock.ElapsedMilliseconds)))
            {
                CaptureFuncResult result = _config.CallBackFunc(new AudioPacket(GeneratePacket()));
                if (_config.DebugMode)
                {
                    _logger.Debug($"Packet {packetsDelivered} delivered: {result}");
                }
                packetsDelivered++;
            }
        }

        private byte[] GeneratePacket()
        {
            int channels = _config.AudioOutputChannels;
            int samplesPerChannel = _config.AudioOutputSampleRate * PacketMs / 1000;
            byte[] pcm = new byte[samplesPerChannel * channels * 2];

            for (int i = 0; i < samplesPerChannel; i++)
            {
                double t = (double)(_samplesGenerated + i) / _config.AudioOutputSampleRate;
                double value = 0;
                if (_config.CaptureDefaultInput)
                {
                    value += ToneAmplitude * Math.Sin(2 * Math.PI * InputToneHz * t);
                }
                if (_config.CaptureDefaultOutput)
                {
                    value += ToneAmplitude * Math.Sin(2 * Math.PI * OutputToneHz * t);
                }

                short sample = (short)value;
                for (int channel = 0; channel < channels; channel++)
                {
                    int offset = (i * channels + channel) * 2;
                    pcm[offset] = (byte)sample;
                    pcm[offset + 1] = (byte)(sample >> 8);
                }
            }

            _samplesGenerated += samplesPerChannel;
            return pcm;
        }

        public void Dispose()
        {
            Stop();
            _stopEvent.Dispose();
        }
    }
}
