namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// Idle time, sent so the server can mail the manager.
    /// </summary>
    public class SendIdleTimeEmailToManagerInputModel
    {
    }
}
