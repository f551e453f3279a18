/*
 * Delegate signature for handlers that receive a sender and process change arguments.
 */
using CydaRel.Tracker.Core.ActivityComponent.ApplicationEventArgs;

namespace CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors
{
    public delegate void ProcessChangedEventHandler(object sender, ProcessChangeAccessArgs args);
}
