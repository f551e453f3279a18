/*
 * Implements the tracker interactive control with empty methods, so callers can invoke any member,
 * in any order, with no effect.
 */
namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views.SilentStubs
{
    public class SilentTrackerInteractiveControlMac : Core.ViewComponent.Interfaces.Views.ITrackerInteractiveControl
    {
        #region Implementations of ITrackerInteractiveControl
        /// <summary>
        /// No resources are held, so repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
        }

        public void Initialize()
        {
        }

        public void BringToForeground()
        {
        }

        public void HideApplicationFromForeground()
        {
        }

        #endregion
    }
}
