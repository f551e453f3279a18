namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

/// <summary>
/// The user's breaks of one day.
/// </summary>
public interface IUserBreaksViewModel
{
}
