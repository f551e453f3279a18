using System.Threading;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// Replace-on-start ownership of the single polling loop: each start takes ownership,
    /// and every earlier loop sees that it is no longer the owner.
    /// Thread-safe.
    /// </summary>
    public sealed class PollLoopOwnership
    {
        /// <summary>
        /// Only ever increments. Each owner's number is unique until the int wraps around.
        /// </summary>
        private int _currentOwner;

        /// <summary>
        /// Take ownership and return an ownership test. Every earlier owner's test returns
        /// false from now on.
        /// </summary>
        public System.Func<bool> TakeOwnership()
        {
            var owner = Interlocked.Increment(ref _currentOwner);
            // The closure captures this owner's number, so its test stays true only until a later
            // TakeOwnership increments the counter.
            return () => Volatile.Read(ref _currentOwner) == owner;
        }
    }
}
