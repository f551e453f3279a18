namespace CydaRel.Tracker.Core.ActivityComponent.Models.Hub
{
    public class TrackingSystemInfoModel
    {
    }
}
