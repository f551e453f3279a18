using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Interfaces
{
    public interface IActivityController
    {
        void StartTracking(bool userInitiated, ApplicationDateTimeEntity applicationDateTimeEntity, string reason);
    }
}
