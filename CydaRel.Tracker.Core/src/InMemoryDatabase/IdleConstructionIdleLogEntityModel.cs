namespace CydaRel.Tracker.Core.InMemoryDatabase
{
    /// <summary>
    /// State of the idle span being built.
    /// </summary>
    public class IdleConstructionIdleLogEntityModel
    {
        /// <summary>
        /// True once the idle span has been confirmed as a full idle cycle.
        /// </summary>
        public bool CompletedIdleCycle { get; set; }

        /// <summary>
        /// How long the user has been idle, as the idle-time alert shows it.
        /// </summary>
        public string IdleLogDescription { get; set; }

        /// <summary>
        /// Seconds left before the idle span becomes a full idle cycle, as the half-idle countdown shows them.
        /// </summary>
        public int SecondsToFullIdle { get; set; }
    }
}
