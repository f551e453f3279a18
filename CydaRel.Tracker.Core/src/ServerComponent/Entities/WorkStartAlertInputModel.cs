namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// Work start, sent so the server can mail the manager.
    /// </summary>
    public class WorkStartAlertInputModel
    {
    }
}
