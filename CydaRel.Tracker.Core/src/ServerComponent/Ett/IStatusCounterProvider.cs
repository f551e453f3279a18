using System;

namespace CydaRel.Tracker.Core.ServerComponent.Ett;

/// <summary>
/// Counters of the tracker's sync status shown beside the sync button.
/// </summary>
public interface IStatusCounterProvider
{
    /// <summary>
    /// When the last sync with the server finished (UTC).
    /// </summary>
    DateTime? TrackerLatestSyncMarker { get; set; }

    /// <summary>
    /// How often the tracker syncs.
    /// </summary>
    TimeSpan? TrackerSyncPeriod { get; set; }

    /// <summary>
    /// When the user was last seen active (UTC).
    /// </summary>
    DateTime? UserLastActiveOn { get; set; }

    /// <summary>
    /// The server's time (UTC) as last read from the server.
    /// </summary>
    DateTime? ServerTime { get; set; }

    /// <summary>
    /// The tracker's status as shown (Working, Idle, On Break, Offline).
    /// </summary>
    string CurrentStatusDisplay { get; set; }
}
