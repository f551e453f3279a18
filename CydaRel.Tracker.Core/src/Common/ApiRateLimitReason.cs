namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// Why a call was shaped by the client-side rate limit.
    /// </summary>
    public enum ApiRateLimitReason
    {
        /// <summary>
        /// The call was not shaped (also the limiter's answer when it failed itself).
        /// </summary>
        None = 0,

        /// <summary>
        /// The policy's name for an unshaped call: it goes through at once. The same value as
        /// None, so the limiter closes any throttling episode on it.
        /// </summary>
        Allowed = None,

        /// <summary>
        /// The host's call budget is spent; the call waits for, or is refused until, a token.
        /// </summary>
        HostBudget = 2,

        /// <summary>
        /// The server asked (429/503 with Retry-After) that the endpoint be left alone for a while.
        /// </summary>
        ServerCooldown = 3
    }
}
