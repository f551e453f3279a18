namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// Late work start, sent so the server can mail the manager.
    /// </summary>
    public class LateStartAlertInputModel
    {
    }
}
