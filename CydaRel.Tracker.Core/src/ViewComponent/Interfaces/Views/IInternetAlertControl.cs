namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The alert shown while the server cannot be reached.
/// </summary>
public interface IInternetAlertControl
{
}
