namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// Use of a non-productive application, sent so the server can alert the manager.
    /// </summary>
    public class NonProductiveAppUsageAlertModel
    {
    }
}
