using System;
using System.Diagnostics;
using System.Text;
using GallaVik.ExternalCommands;
using GallaVik.Interfaces;

namespace GallaVik.Pipes
{
    /// <summary>
    /// Output pipe into vpxenc: the Y4M stream written to WriteStream goes to vpxenc's standard
    /// input, and vpxenc encodes it to a VP8 WebM file.
    /// </summary>
    internal class VideoRecordingPipe_VPXENC : VideoRecordingPipe_FileStream
    {
        private readonly string _vpxencPath;
        private Process _vpxenc;

        public VideoRecordingPipe_VPXENC(string vpxencPath, string outputFileName, IVideoRecordingLogger logger, DateTime startTime)
            : base(outputFileName, logger, startTime)
        {
            _vpxencPath = ExternalCommandPath.Resolve(vpxencPath, "vpxenc");
        }

        public override bool OpenPipe()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(_vpxencPath)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                StandardInputEncoding = new UTF8Encoding(false)
            };
            // One pass in real-time mode, as frames arrive while the screen is recorded; the
            // frame size and rate come from the Y4M header read from standard input ("-").
            foreach (string argument in new[] { "--codec=vp8", "--webm", "--passes=1", "--rt", "--quiet", "-o", OutputFileName, "-" })
            {
                startInfo.ArgumentList.Add(argument);
            }

            try
            {
                _vpxenc = Process.Start(startInfo);
                _vpxenc.ErrorDataReceived += (sender, args) =>
                {
                    if (!string.IsNullOrWhiteSpace(args.Data))
                    {
                        _logger.Debug("VPXENC: " + args.Data);
                    }
                };
                _vpxenc.BeginErrorReadLine();
                WriteStream = _vpxenc.StandardInput;
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("VPXENC: Unable to start " + _vpxencPath, ex);
                return false;
            }
        }

        /// <summary>
        /// Ends vpxenc's input and waits for it to finish the file.
        /// </summary>
        public override bool ClosePipe()
        {
            if (!base.ClosePipe())
            {
                return false;
            }

            _vpxenc.WaitForExit();
            int exitCode = _vpxenc.ExitCode;
            _vpxenc.Dispose();
            _vpxenc = null;

            if (exitCode != 0)
            {
                _logger.Error("VPXENC: exited with code " + exitCode + " for " + OutputFileName, null);
                return false;
            }
            return true;
        }
    }
}
