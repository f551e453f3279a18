using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ServerComponent.Ett;

/// <summary>
/// Client of the server hub that keeps the task timer in step across the user's devices.
/// </summary>
public interface IEttTimerHubClient
{
    /// <summary>
    /// Sends the current timer state to the hub.
    /// </summary>
    Task BroadcastTimerSyncAsync();
}
