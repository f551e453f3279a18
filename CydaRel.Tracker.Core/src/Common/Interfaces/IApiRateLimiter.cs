using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.Common.Interfaces
{
    /// <summary>
    /// Paces calls to the Web API so that the client stays inside its request budget.
    /// </summary>
    public interface IApiRateLimiter
    {
        /// <summary>
        /// Waits, where the policy allows it, until the caller may send a request to the given URI.
        /// </summary>
        Task<ApiRateLimitDecision> AcquireAsync(Uri requestUri, CancellationToken cancellationToken);

        /// <summary>
        /// Takes any rate-limit signal from an answer the server has already given.
        /// </summary>
        void RecordResponse(Uri requestUri, HttpResponseMessage response);
    }
}

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// The outcome of asking to send a request now.
    /// </summary>
    public readonly struct ApiRateLimitDecision
    {
        /// <summary>
        /// When allowed is false, wait is the time until a slot frees rather than a delay to sleep.
        /// </summary>
        public ApiRateLimitDecision(bool allowed, TimeSpan wait, ApiRateLimitReason reason)
        {
            Allowed = allowed;
            Wait = wait;
            Reason = reason;
        }

        /// <summary>
        /// False when the request should not be sent now; no wait is made for it.
        /// </summary>
        public bool Allowed { get; }

        /// <summary>
        /// How long the caller waits before sending, or, when not allowed, until a slot frees.
        /// </summary>
        public TimeSpan Wait { get; }

        /// <summary>
        /// None means the call was not shaped; any other value starts or continues a throttling
        /// episode.
        /// </summary>
        public ApiRateLimitReason Reason { get; }
    }
}
