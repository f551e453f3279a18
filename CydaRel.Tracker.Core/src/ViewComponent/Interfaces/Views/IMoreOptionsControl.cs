namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The more-options page of the tracker.
/// </summary>
public interface IMoreOptionsControl
{
}
