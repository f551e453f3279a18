/*
 * Contract for a SignalR connection that can be initialized, restarted and torn down, and that is
 * handed a user's real-time status for the hub.
 */
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models.Hub;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces;

public interface ITrackerLiveConnection
{
    Task RestartSignalRConnection();
    Task Initialize();
    void NotifyStatusToHubAsync(UserRealTimeData userRealTimeData);
    void SetSignalRTeardown();
}
