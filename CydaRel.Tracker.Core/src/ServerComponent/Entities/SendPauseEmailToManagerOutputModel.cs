namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// The server's answer to a pause mail, read from the reply's Data.
    /// </summary>
    public class SendPauseEmailToManagerOutputModel
    {
    }
}
