namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The splash shown while the tracker starts.
/// </summary>
public interface ISplashControl
{
}
