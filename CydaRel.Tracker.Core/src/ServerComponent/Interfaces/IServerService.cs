using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ServerComponent.Interfaces;

/// <summary>
/// Pushes the tracker's pending data to the server.
/// </summary>
public interface IServerService
{
    /// <summary>
    /// Starts a sync unless one is running; reason is logged, state is passed on to the sync.
    /// </summary>
    Task TrySyncToServerAsync(string reason, object state);
}
