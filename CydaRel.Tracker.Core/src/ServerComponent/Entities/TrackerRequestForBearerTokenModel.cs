namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// Request for a new bearer token for the tracker.
    /// </summary>
    public class TrackerRequestForBearerTokenModel
    {
    }
}
