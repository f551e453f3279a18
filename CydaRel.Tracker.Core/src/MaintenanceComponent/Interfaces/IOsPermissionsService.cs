using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

/// <summary>
/// Watches the operating system's privacy permissions and reports their changes to the server.
/// </summary>
public interface IOsPermissionsService
{
    /// <summary>
    /// Starts watching; only the first call has an effect.
    /// </summary>
    void Start();

    /// <summary>
    /// Reads the permissions now and sends what changed; reason is stored with each change.
    /// </summary>
    Task RefreshAsync(string reason);
}
