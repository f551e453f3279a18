namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The list of the day's tracker events.
/// </summary>
public interface ITimeEventsControl
{
}
