using System;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    /// <summary>
    /// Decides whether the task tracker may show itself and capture: never while no user is signed
    /// in to the tracker.
    /// </summary>
    public static class TaskTrackerCaptureGate
    {
        /// <summary>
        /// True when the user has logged out, or when no signed-in user (a user id other than
        /// Guid.Empty) is known yet.
        /// </summary>
        public static bool IsUserLoggedOutOfTracker(IInMemoryDb db)
        {
            if (db == null)
                return true;

            if (db.IsUserLogout)
                return true;

            var userId = db.UserContextAppEntity?.UserId;
            return !userId.HasValue || userId.Value == Guid.Empty;
        }
    }
}
