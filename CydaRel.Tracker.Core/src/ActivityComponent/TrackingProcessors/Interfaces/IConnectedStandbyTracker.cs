/*
 * Contract that hooks connected standby and exposes a settable handler for power change events.
 */
namespace CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces;

public interface IConnectedStandbyTracker
{
    bool HookConnectedStandBy();
    ConnectedStandbyEventHandler PowerChangeEvent { get; set; }
}
