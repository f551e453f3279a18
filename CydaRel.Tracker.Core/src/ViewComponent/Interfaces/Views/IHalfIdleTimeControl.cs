namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The countdown asking an idle user to click if still working.
/// </summary>
public interface IHalfIdleTimeControl
{
}
