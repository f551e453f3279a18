namespace CydaRel.Tracker.Core.InMemoryDatabase
{
    /// <summary>
    /// What the server allows the user to do in interactive mode.
    /// </summary>
    public class InteractiveModeSettingsModel
    {
        public bool AbilityToPause { get; set; }

        public bool AbilityToFinish { get; set; }

        public bool AbilityToSelectBreakReasons { get; set; }
    }
}
