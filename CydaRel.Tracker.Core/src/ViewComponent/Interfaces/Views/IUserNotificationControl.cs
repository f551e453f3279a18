namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The panel showing the user's reminders (breaks, start of work).
/// </summary>
public interface IUserNotificationControl
{
}
