namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// Suspicious activity, sent so the server can mail the manager.
    /// </summary>
    public class SuspiciousAlertInputModel
    {
    }
}
