namespace EvnerexAudioRecorderCore.Interfaces
{
    /// <summary>
    /// What an Opus encoder is tuned for.
    /// </summary>
    public enum OpusApplicationType
    {
        /// <summary>
        /// Speech
        /// </summary>
        Application_VoIP
    }
}
