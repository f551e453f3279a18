using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common.Enums;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    /// <summary>
    /// Callers must inspect the result of TryPerform. A suppressed duplicate or a failed command
    /// means any follow-up should be skipped. PulseCountdownKeepAlive only re-anchors the countdown
    /// and is not itself an action.
    /// </summary>
    public interface IPowerActionService
    {
        /// <summary>
        /// Performs the configured OS action. Returns a <see cref="PowerActionResult"/>
        /// describing what actually happened — notably whether a same-key duplicate
        /// was suppressed inside the dedupe window, or the underlying command
        /// failed. Callers should use this to decide whether to proceed with any
        /// follow-up (e.g. closing a new "schedule" break record) instead of
        /// firing and forgetting.
        /// </summary>
        PowerActionResult TryPerform(InactivityPowerActionEnum action);

        /// <summary>
        /// Re-anchors the power-action pulse countdown so the next trigger
        /// happens a full configured interval from now. Callers fire it on
        /// every Tracker state transition out of the idle/paused states
        /// (Start, Resume, ShowScreenshot) so a user who just acknowledged
        /// the "you're still working — take a break?" prompt doesn't
        /// immediately fire another action seconds later.
        /// </summary>
        void PulseCountdownKeepAlive();

        /// <summary>
        /// Tells whether the current session is the only active console session
        /// </summary>
        bool IsSoleActiveConsoleSession();
    }
}
