using CydaRel.Tracker.Core.ActivityComponent.ApplicationEventArgs;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    /// <summary>
    /// An abstraction with exposed methods to forcefully persist the events
    /// </summary>
    public interface IApplicationEventsService
    {
        /// <summary>
        /// Forces the event service to persist the activities
        /// </summary>
        void PersistEvents(ApplicationDateTimeEntity applicationDateTimeEntity);

        /// <summary>
        /// Publishes the specific tracker event
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="eventTriggeredOn"></param>
        void PushATrackerEvent(string eventName, ApplicationDateTimeEntity eventTriggeredOn);
    }
}
