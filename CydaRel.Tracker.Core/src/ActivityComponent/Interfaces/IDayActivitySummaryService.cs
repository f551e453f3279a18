using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    /// <summary>
    /// Keeps the day's activity stretches (working, idle, break) and moves the tracker between
    /// them.
    /// </summary>
    public interface IDayActivitySummaryService
    {
        DayActivitySummaryModel GetTheMostRecentActivity();

        TrackerStatusEnum GetTheCurrentStatus();

        void PauseAsync(PauseCommandEventArgs pauseCommandEventArgs, string reason);

        /// <summary>
        /// forceEarlyResume closes a break before its planned end.
        /// </summary>
        void ResumeAsync(bool forceEarlyResume, ApplicationDateTimeEntity applicationDateTimeEntity, string reason);

        /// <summary>
        /// Pushes the day to the server when the window closes.
        /// </summary>
        Task CrashSync(string reason);

        /// <summary>
        /// Ends the open stretch at exitTime (now when null) and pushes the day to the server.
        /// </summary>
        Task ExitSync(string reason, ApplicationDateTimeEntity exitTime);

        Task RefreshViewsAsync();
    }
}
