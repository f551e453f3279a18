namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The tracker's status page without pause and resume choices.
/// </summary>
public interface IReadonlyDisplayControl
{
}
