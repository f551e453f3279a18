namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The password reset form (reset code by mail, then a new password).
/// </summary>
public interface IForgotPasswordControl
{
}
