namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The tracker's main window.
/// </summary>
public interface ITrackerInteractiveControl
{
    /// <summary>
    /// Resolves the window's services and view model; the host calls it once before showing the window.
    /// </summary>
    void Initialize();

    /// <summary>
    /// Shows the window above the others.
    /// </summary>
    void BringToForeground();
}
