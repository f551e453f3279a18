using System;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    /// <summary>
    /// Call Initialize to schedule collection; disposing is the creator's job.
    /// </summary>
    public interface IGarbageCollectionAgent : IDisposable
    {
        /// <summary>
        /// Initializes and schedules the garbage collection services
        /// </summary>
        void Initialize();
    }
}
