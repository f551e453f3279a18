namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The popup offering the app-store link.
/// </summary>
public interface IPlayStoreLinkPopUpControl
{
}
