using System;
using System.IO;
using GallaVik.Interfaces;

namespace GallaVik.Pipes
{
    /// <summary>
    /// Output pipe that writes the recording straight to a file. VideoRecordingPipe_VPXENC
    /// opens and closes it differently.
    /// </summary>
    internal class VideoRecordingPipe_FileStream : IVideoRecordingPipe
    {
        protected readonly IVideoRecordingLogger _logger;

        public string OutputFileName { get; }
        public DateTime StartTime { get; }
        public bool IsOpen => WriteStream != null;
        public StreamWriter WriteStream { get; protected set; }

        public VideoRecordingPipe_FileStream(string outputFileName, IVideoRecordingLogger logger, DateTime startTime)
        {
            OutputFileName = outputFileName;
            _logger = logger;
            StartTime = startTime;
        }

        public virtual bool OpenPipe()
        {
            try
            {
                WriteStream = new StreamWriter(new FileStream(OutputFileName, FileMode.Create, FileAccess.Write));
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("FileStream: Unable to create output file " + OutputFileName, ex);
                return false;
            }
        }

        public virtual bool ClosePipe()
        {
            if (WriteStream == null)
            {
                return false;
            }

            WriteStream.Dispose();
            WriteStream = null;
            return true;
        }
    }
}
