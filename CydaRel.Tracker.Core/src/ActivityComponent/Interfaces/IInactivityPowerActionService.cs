namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    /// <summary>
    /// Only Initialize is exposed, so no power action runs until it is called.
    /// </summary>
    public interface IInactivityPowerActionService
    {
        /// <summary>
        /// Initializes the inactivity power action service
        /// </summary>
        void Initialize();
    }
}
