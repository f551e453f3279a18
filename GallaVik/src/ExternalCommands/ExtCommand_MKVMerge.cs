using System;
using System.Diagnostics;
using GallaVik.Interfaces;

namespace GallaVik.ExternalCommands
{
    /// <summary>
    /// Muxes a video file and an audio file into one WebM file with mkvmerge.
    /// </summary>
    internal class ExtCommand_MKVMerge : IVideoRecordingExternalCommand
    {
        private readonly string _mkvmergePath;
        private readonly string _videoInputName;
        private readonly string _audioInputName;
        private readonly string _outputMuxFileName;
        private readonly IVideoRecordingLogger _logger;

        public string ErrorMessage { get; private set; }
        public bool HadError { get; private set; }

        public ExtCommand_MKVMerge(string mkvmergePath, string videoInputName, string audioInputName, string outputMuxFileName, IVideoRecordingLogger logger)
        {
            _mkvmergePath = ExternalCommandPath.Resolve(mkvmergePath, "mkvmerge");
            _videoInputName = videoInputName;
            _audioInputName = audioInputName;
            _outputMuxFileName = outputMuxFileName;
            _logger = logger;
        }

        public bool ExecuteCommand()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(_mkvmergePath)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // --webm keeps the output a WebM file whatever its name's extension.
            foreach (string argument in new[] { "--webm", "--quiet", "-o", _outputMuxFileName, _videoInputName, _audioInputName })
            {
                startInfo.ArgumentList.Add(argument);
            }

            try
            {
                using (Process mkvmerge = Process.Start(startInfo))
                {
                    // mkvmerge reports warnings and errors on standard output.
                    string output = mkvmerge.StandardOutput.ReadToEnd();
                    mkvmerge.WaitForExit();

                    // Exit code 1 means warnings only: the file has been written.
                    HadError = mkvmerge.ExitCode > 1;
                    if (HadError)
                    {
                        ErrorMessage = "mkvmerge exited with code " + mkvmerge.ExitCode + ": " + output.Trim();
                        _logger.Error("MUX: " + ErrorMessage, null);
                    }
                    else if (output.Length > 0)
                    {
                        _logger.Info("MUX: " + output.Trim());
                    }
                }
            }
            catch (Exception ex)
            {
                HadError = true;
                ErrorMessage = ex.Message;
                _logger.Error("MUX: Unable to run " + _mkvmergePath, ex);
            }

            return !HadError;
        }
    }
}
