namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The tab strip (home, time, apps, events, hours, activity, more) of the tracker.
/// </summary>
public interface ITrackerOptionsControl
{
}
