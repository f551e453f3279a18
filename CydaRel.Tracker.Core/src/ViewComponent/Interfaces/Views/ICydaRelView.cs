namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// A tracker window that can be brought to the front.
/// </summary>
public interface ICydaRelView
{
}
