using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using EvnerexAudioRecorderCore.Interfaces;
using EvnerexAudioRecorderCore.OggWriter;
using GallaVik.Composer;
using GallaVik.Config;
using GallaVik.Interfaces;
using GallaVik.Mux;
using JalviLix;
using Xunit;

// The recorders share AudioManager's single instance, and one test points the program folder
// elsewhere for a moment.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GallaVik.Tests
{
    /// <summary>
    /// Each test records into its own temporary folder, which is deleted afterwards.
    /// </summary>
    public class RecordingTests : IDisposable
    {
        /// <summary>
        /// The limit applies to each event separately. Any event that arrives restarts the wait.
        /// </summary>
        private static readonly TimeSpan EventTimeout = TimeSpan.FromSeconds(30);
        private readonly string _folder = Directory.CreateTempSubdirectory("gallavik-").FullName;
        private readonly TestLogger _logger = new TestLogger();

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void AudioVideoRecording_GivesWebmWithVp8VideoAndOpusAudio()
        {
            var events = new BlockingCollection<AudioVideoRecorderEventArgs>();
            using IAudioVideoRecorder recorder = VideoRecording.CreateAudioVideoRecorder(new TestCapture(320, 240), _logger);
            recorder.AudioVideoRecorderEvents += (sender, args) => events.Add(args);
            IAudioVideoRecorderConfig config = recorder.CreateConfiguration();
            config.AudioVideoOutputDirectory = _folder;
            config.VideoTargetFrameRate = 10;

            Assert.True(recorder.StartAudioVideoRecording(config));
            // About two seconds of frames, at 10 per second.
            Thread.Sleep(2000);
            recorder.StopAudioVideoRecording();
            // Muxing runs after the recording stops. Other events are skipped until MuxStopped
            // comes.
            AudioVideoRecorderEventArgs muxed = WaitFor(events, args => args.EventType == AudioVideoRecorderEventType.MuxStopped);

            Assert.Equal("[MUX] Mux Completed.", muxed.Message);
            Assert.Equal(new[] { "video VP8", "audio Opus" }, Tools.MkvmergeTracks(muxed.OutputFileName, out _));
            // The mux inputs are deleted by default.
            Assert.Equal(new[] { muxed.OutputFileName }, Directory.GetFiles(_folder));
        }

        [Fact]
        public void VideoOnlyRecording_HasTheScaledFrameSize()
        {
            var events = new BlockingCollection<VideoRecorderEventArgs>();
            using IVideoRecorder recorder = VideoRecording.CreateVideoRecorder(new TestCapture(320, 240), _logger);
            recorder.VideoRecorderEvents += (sender, args) => events.Add(args);
            IVideoRecorderConfig config = recorder.CreateConfiguration();
            config.VideoOutputDirectory = _folder;
            // With scaling 2 the 320×240 capture is halved to 160×120, the size checked below.
            config.FrameScaling = 2;

            Assert.True(recorder.StartVideoRecording(config));
            Thread.Sleep(2500);
            recorder.StopVideoRecording();
            VideoRecorderEventArgs stopped = WaitFor(events, args => args.EventType == VideoRecorderEventType.VideoRecordingStopped);

            Assert.Equal(new[] { "video VP8" }, Tools.MkvmergeTracks(stopped.OutputFileName, out var identification));
            Assert.Equal("160x120", identification.GetProperty("tracks")[0].GetProperty("properties").GetProperty("pixel_dimensions").GetString());
        }

        [Fact]
        public void WebmOpusMuxer_MuxesVpxencOutputWithOggOpus()
        {
            string y4m = Path.Combine(_folder, "frame.y4m"), webm = Path.Combine(_folder, "video.webm");
            string ogg = Path.Combine(_folder, "audio.opus"), output = Path.Combine(_folder, "muxed.webm");
            // One 64×48 frame at brightness 100, saved as Y4M for vpxenc to encode into the WebM
            // input.
            new VideoFrameToY4M().SaveFrameToY4M(y4m, new TestFrame(64, 48, 100));
            Tools.Run("vpxenc", "--codec=vp8", "--quiet", "-o", webm, y4m);

            Assert.True(AudioManager.AudioManagerInstance().Initialise(_logger));
            IOpusEncoder encoder = AudioManager.AudioManagerInstance().AudioDriver.CreateOpusEncoder(OpusApplicationType.Application_VoIP, 16000, 1);
            using (var stream = File.Create(ogg))
            {
                var writer = new OggOpusFileWriter(stream, 16000, 1);
                // 640 bytes of silence is 320 16-bit mono samples, which is 20 ms at 16 kHz and
                // matches the 20 given per packet. 50 packets make one second.
                byte[] pcm = new byte[640], packet = new byte[254];
                for (int i = 0; i < 50; i++)
                {
                    // The encoded length goes in as a byte. The 254-byte packet buffer keeps that
                    // length within a byte.
                    writer.AddSingleOpusPacket(packet, (byte)encoder.Encode(pcm, pcm.Length, packet, packet.Length), 20);
                }
                writer.CloseOutput();
            }

            Assert.True(WebmOpusMuxer.Mux(webm, ogg, output, _logger));
            Assert.Equal(new[] { "video VP8", "audio Opus" }, Tools.MkvmergeTracks(output, out _));
        }

        [Fact]
        public void AudioManager_WithoutDriverFile_ReturnsFalseAndLogs()
        {
            // A fresh instance, as the shared one may already have loaded the driver, in a program
            // folder that holds no driver file.
            var manager = (IAudioManager)Activator.CreateInstance(typeof(AudioManager), nonPublic: true);
            object programFolder = AppContext.GetData("APP_CONTEXT_BASE_DIRECTORY");
            // Points the program folder at the empty test folder. The trailing separator matches
            // the form of a base directory.
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", _folder + Path.DirectorySeparatorChar);
            try
            {
                Assert.False(manager.Initialise(_logger));
            }
            finally
            {
                // Restored in finally, so later tests see the real program folder even when the
                // assertion fails.
                AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", programFolder);
            }

            Assert.Null(manager.AudioDriver);
            Assert.Contains("Error: [AUDIO] Error loading AudioDriver EvnerexLinuxAudio.o", _logger.Messages);
        }

        private static T WaitFor<T>(BlockingCollection<T> events, Func<T, bool> wanted)
        {
            // TryTake returns false once EventTimeout passes with no event, which ends the loop in
            // a TimeoutException.
            while (events.TryTake(out T args, EventTimeout))
            {
                if (wanted(args))
                {
                    return args;
                }
            }
            throw new TimeoutException("The awaited event did not come");
        }
    }
}
