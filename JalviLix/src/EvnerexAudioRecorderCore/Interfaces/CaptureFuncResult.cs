namespace EvnerexAudioRecorderCore.Interfaces
{
    /// <summary>
    /// What a capture callback returns to the driver.
    /// </summary>
    public enum CaptureFuncResult
    {
        /// <summary>
        /// The packet was taken.
        /// </summary>
        Success
    }
}
