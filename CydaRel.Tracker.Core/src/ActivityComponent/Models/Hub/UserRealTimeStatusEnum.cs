/*
 * Real-time user states with fixed numeric values; Offline is zero and so is the default.
 */
namespace CydaRel.Tracker.Core.ActivityComponent.Models.Hub;

public enum UserRealTimeStatusEnum
{
    Offline = 0,
    Active = 1,
    Idle = 2,
    OnBreak = 3,
    Finished = 4
}
