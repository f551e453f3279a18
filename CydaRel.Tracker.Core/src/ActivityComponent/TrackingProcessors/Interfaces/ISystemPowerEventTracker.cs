/*
 * Contract exposing a settable handler for power mode change events.
 */
namespace CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces;

public interface ISystemPowerEventTracker
{
    PowerModeChangeEventHandler PowerModeChanged { get; set; }
}
