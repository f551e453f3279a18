namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The tracker's home page with its pause and resume choices.
/// </summary>
public interface IPauseOrResumeControl
{
}
