namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

/// <summary>
/// The welcome panel of the task tracker.
/// </summary>
public interface IWelcomeControlViewModel
{
}
