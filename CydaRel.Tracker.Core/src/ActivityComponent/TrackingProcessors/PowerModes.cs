namespace CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors
{
    /// <summary>
    ///     Power mode code.
    /// </summary>
    public enum PowerModes
    {
        /// <summary>
        /// Numbering starts at 1, so a default value of 0 matches no named mode.
        /// </summary>
        Resume = 1,
        StatusChange = 2,
        Suspend = 3
    }
}
