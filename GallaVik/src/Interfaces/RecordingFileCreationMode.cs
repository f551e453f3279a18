namespace GallaVik.Interfaces
{
    /// <summary>
    /// Determins how the video recording process outputs capture data to files.
    /// </summary>
    public enum RecordingFileCreationMode
    {
        /// <summary>
        /// output all capture data for the entire recording into a single video file.
        /// the file will be closed when recording completes.
        /// </summary>
        SingleFile,
        /// <summary>
        /// Output all capture data in Duration based files. Multiple files will be output during the recording as
        /// data captured exceeds the duration time span supplied. Useful for very long recordings to isolate sections of
        /// capture data to smaller file sizes. This mode is also useful to file game play for game playback systems.
        /// </summary>
        MultipleFiles
    }
}
