namespace CydaRel.Tracker.Core.ActivityComponent.Models.Hub
{
    public class UserRealTimeData
    {
    }
}
