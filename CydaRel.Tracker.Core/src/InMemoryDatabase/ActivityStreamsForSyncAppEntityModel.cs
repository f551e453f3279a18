using System;
using System.Collections.Concurrent;
using CydaRel.Tracker.Core.ActivityComponent.Models;

namespace CydaRel.Tracker.Core.InMemoryDatabase
{
    /// <summary>
    /// Application-usage stretches waiting to be synced, and the one running now.
    /// </summary>
    public class ActivityStreamsForSyncAppEntityModel
    {
        public ActivityLogAppEntity RunningActivityLogAppEntity { get; set; }

        public ConcurrentDictionary<Guid, ActivityLogAppEntity> ActivityLogDbEntities { get; set; } =
            new ConcurrentDictionary<Guid, ActivityLogAppEntity>();
    }
}
