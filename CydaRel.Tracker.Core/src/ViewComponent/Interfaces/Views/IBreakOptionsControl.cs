namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The break reason and questions asked when the user takes a break.
/// </summary>
public interface IBreakOptionsControl
{
}
