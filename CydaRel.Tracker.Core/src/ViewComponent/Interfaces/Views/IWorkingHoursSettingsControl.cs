namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The page showing the user's working hours and their messages.
/// </summary>
public interface IWorkingHoursSettingsControl
{
}
