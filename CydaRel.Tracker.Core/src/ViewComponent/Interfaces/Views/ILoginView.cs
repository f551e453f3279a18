namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The sign-in form.
/// </summary>
public interface ILoginView
{
}
