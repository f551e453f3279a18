using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using GallaVik;
using GallaVik.Interfaces;

namespace Recording.Example
{
    /// <summary>
    /// Records about 3 seconds of moving coloured frames, first with the audio driver's generated
    /// tone (a WebM with VP8 video and Opus audio, muxed by mkvmerge), then video only, and prints
    /// the events and the files written. The output folder is the first argument (default
    /// ./recordings).
    /// </summary>
    public static class Program
    {
        private static readonly TimeSpan EventTimeout = TimeSpan.FromSeconds(60);

        public static int Main(string[] args)
        {
            // A relative path is resolved against the current directory, so the listing at the end
            // shows full paths.
            string outputDirectory = Path.GetFullPath(args.Length > 0 ? args[0] : "recordings");
            Directory.CreateDirectory(outputDirectory);
            var logger = new ConsoleLogger();
            // Both recorders share one queue. Events that arrive after a wait has returned stay
            // queued and are printed by the next wait.
            var events = new BlockingCollection<string>();
            bool complete;

            Console.WriteLine("== Audio and video");
            using (IAudioVideoRecorder recorder = VideoRecording.CreateAudioVideoRecorder(new MovingColourCapture(), logger))
            {
                // The "|" separates the event type from the text so that WaitForEvent can match
                // the type by prefix.
                recorder.AudioVideoRecorderEvents += (sender, e) => events.Add($"{e.EventType}|{e.Message} {e.OutputFileName}");
                IAudioVideoRecorderConfig config = recorder.CreateConfiguration();
                config.AudioVideoOutputDirectory = outputDirectory;
                config.AudioVideoOutputPrefix = "AudioVideo";
                config.VideoTargetFrameRate = 10;
                recorder.StartAudioVideoRecording(config);
                // Recording length follows wall time: about 30 frames at the target of 10 per
                // second.
                Thread.Sleep(3000);
                recorder.StopAudioVideoRecording();
                // Only the MuxStopped wait decides the exit code; the result of the Shutdown wait
                // is ignored.
                complete = WaitForEvent(events, nameof(AudioVideoRecorderEventType.MuxStopped));
                recorder.Shutdown();
                WaitForEvent(events, nameof(AudioVideoRecorderEventType.Shutdown));
            }

            Console.WriteLine("== Video only");
            using (IVideoRecorder recorder = VideoRecording.CreateVideoRecorder(new MovingColourCapture(), logger))
            {
                recorder.VideoRecorderEvents += (sender, e) => events.Add($"{e.EventType}|{e.Message} {e.OutputFileName}");
                IVideoRecorderConfig config = recorder.CreateConfiguration();
                config.VideoOutputDirectory = outputDirectory;
                config.VideoOutputPrefix = "VideoOnly";
                // No frame rate is set here, so this run uses the configuration's default.
                recorder.StartVideoRecording(config);
                Thread.Sleep(3000);
                recorder.StopVideoRecording();
                // The wait is called before &= combines the results, so it runs even if the first
                // run failed. The exit code is 0 only if both stop events came.
                complete &= WaitForEvent(events, nameof(VideoRecorderEventType.VideoRecordingStopped));
                recorder.Shutdown();
                WaitForEvent(events, nameof(VideoRecorderEventType.Shutdown));
            }

            Console.WriteLine("== Files in " + outputDirectory);
            foreach (string file in Directory.GetFiles(outputDirectory))
            {
                Console.WriteLine($"{new FileInfo(file).Length,10} {file}");
            }
            return complete ? 0 : 1;
        }

        /// <summary>
        /// Prints events as they come until one of the given type, or gives up after a minute.
        /// </summary>
        private static bool WaitForEvent(BlockingCollection<string> events, string eventType)
        {
            // The timeout restarts with each event taken, so a steady stream of other events can
            // keep this waiting well past a minute.
            while (events.TryTake(out string received, EventTimeout))
            {
                Console.WriteLine("event: " + received.Replace("|", ": "));
                // Matching on the type plus "|" keeps a type name that is only a prefix of another
                // from matching it.
                if (received.StartsWith(eventType + "|"))
                {
                    return true;
                }
            }
            Console.WriteLine("event: none of type " + eventType + " within " + EventTimeout);
            return false;
        }

        private sealed class ConsoleLogger : IVideoRecordingLogger
        {
            /// <summary>
            /// Ex may be null, and then only the message is printed.
            /// </summary>
            public void Error(string message, Exception Ex) => Console.WriteLine("log error: " + message + (Ex != null ? " (" + Ex.Message + ")" : ""));
            public void Info(string message) => Console.WriteLine("log: " + message);
            public void Debug(string message) => Console.WriteLine("log debug: " + message);
        }
    }
}
