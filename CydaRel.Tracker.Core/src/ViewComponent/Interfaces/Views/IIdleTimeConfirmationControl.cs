namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The idle-time alert asking whether the away time was work.
/// </summary>
public interface IIdleTimeConfirmationControl
{
}
