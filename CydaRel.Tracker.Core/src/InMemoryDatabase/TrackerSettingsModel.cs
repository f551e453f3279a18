using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.InMemoryDatabase.Enums;

namespace CydaRel.Tracker.Core.InMemoryDatabase
{
    public class TrackerSettingsModel
    {
        /// <summary>
        /// True while the company is on its trial.
        /// </summary>
        public bool IsOnTrail { get; set; }

        /// <summary>
        /// False when tracking is disabled from the site; null when the site does not say.
        /// </summary>
        public bool? IsTrackingEnabled { get; set; }

        /// <summary>
        /// The task-tracker mode the site chose; null when it names none.
        /// </summary>
        public TaskTrackerMode? TaskTrackerMode { get; set; }

        /// <summary>
        /// The level the tracker's log is written at.
        /// </summary>
        public LogLevel LogLevelEnum { get; set; }

        /// <summary>
        /// True when the screens are blocked while the idle-time alert is open (the user cannot leave the alert).
        /// </summary>
        public bool BlockScreensOnIdle { get; set; }

        /// <summary>
        /// True when the user may choose whether tracking starts by itself after sign-in.
        /// </summary>
        public bool IsFlexibleTrackingEnabled { get; set; }

        /// <summary>
        /// True when neither a subscription nor a trial lets the company track: the tracker shows the subscription
        /// check instead of its views.
        /// </summary>
        public bool IsSubscriptionEnded { get; set; }

        /// <summary>
        /// Minutes without keyboard or mouse input after which the user counts as idle (the idle-time alert opens; at half
        /// of it the half-idle countdown shows). 0 turns the idle detection off.
        /// </summary>
        public int IdleTimeFrequency { get; set; }
    }
}
