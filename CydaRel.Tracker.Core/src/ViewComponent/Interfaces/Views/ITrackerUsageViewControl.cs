namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The user's worked, idle and start times for the day.
/// </summary>
public interface ITrackerUsageViewControl
{
}
