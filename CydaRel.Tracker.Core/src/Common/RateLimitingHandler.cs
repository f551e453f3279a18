using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common.Interfaces;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// The agent's client-side rate limit as an HttpClient pipeline stage: every message passes
    /// through AcquireAsync before it is sent (delay or refuse), and every response is handed to
    /// RecordResponse on its way back so 429/Retry-After arms that endpoint's cooldown.
    /// </summary>
    public sealed class RateLimitingHandler : DelegatingHandler
    {
        /// <summary>
        /// Reason phrase of the 429 the agent itself synthesizes on refusal, so a caller can tell
        /// "refused before sending" apart from a server 429.
        /// </summary>
        internal const string NotSentReasonPhrase = "Too Many Requests (not sent: agent rate limit)";

        private readonly IApiRateLimiter _rateLimiter;

        public RateLimitingHandler(IApiRateLimiter rateLimiter, HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
            _rateLimiter = rateLimiter;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var uri = request.RequestUri;
            // A missing limiter also passes calls straight through, so the handler can run without
            // throttling.
            if (_rateLimiter is null || uri == null || !uri.IsAbsoluteUri)
            {
                // Without an absolute URI there is no host to key or throttle.
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }

            var decision = await _rateLimiter.AcquireAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!decision.Allowed)
            {
                // A refused call never reaches the inner handler, so it is not recorded as a
                // server response either.
                return CreateNotSentResponse(request, decision);
            }

            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // Only responses that were actually sent arm cooldowns, so the synthesized 429 cannot
            // extend its own cooldown.
            _rateLimiter.RecordResponse(uri, response);
            return response;
        }

        /// <summary>
        /// The refusal: a real 429 carrying Retry-After, marked with NotSentReasonPhrase
        /// as the signal that the server never saw the call.
        /// </summary>
        internal static HttpResponseMessage CreateNotSentResponse(HttpRequestMessage request, ApiRateLimitDecision decision)
        {
            // Rounds up to whole seconds with a minimum of 1; a wait of 2.1 s advertises 3 s, so a
            // caller honoring it is not refused again.
            var retryAfterSeconds = System.Math.Max(1, (int)System.Math.Ceiling(decision.Wait.TotalSeconds));
            var cause = decision.Reason == ApiRateLimitReason.ServerCooldown
                ? "server Retry-After still running"
                : "agent call budget spent";
            return new HttpResponseMessage(HttpStatusCode.TooManyRequests)
            {
                RequestMessage = request,
                ReasonPhrase = NotSentReasonPhrase,
                Content = new StringContent($"Not sent by the agent rate limiter ({cause}). Retry after {retryAfterSeconds}s."),
                Headers = { RetryAfter = new RetryConditionHeaderValue(TimeSpan.FromSeconds(retryAfterSeconds)) },
            };
        }
    }
}
