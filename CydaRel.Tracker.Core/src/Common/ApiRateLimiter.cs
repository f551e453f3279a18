using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.Common.Interfaces;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// Paces the Tracker's calls to the backend per host and per endpoint through
    /// <see cref="ApiRateLimitPolicy"/>, holds an endpoint after the server asks for it
    /// (e.g. with <c>Retry-After</c>), and logs the start and end of each stretch of throttling.
    /// Any failure inside the limiter lets the call through without waiting.
    /// </summary>
    public sealed class ApiRateLimiter : IApiRateLimiter
    {
        private readonly ILoggingManager _loggingManager;
        private readonly IApiLogger _apiLogger;
        private readonly ApiRateLimitPolicy _policy;
        private readonly Stopwatch _clock = Stopwatch.StartNew();

        private readonly object _episodeLock = new object();
        private readonly Dictionary<string, ThrottleEpisode> _episodes =
            new Dictionary<string, ThrottleEpisode>(StringComparer.OrdinalIgnoreCase);

        public ApiRateLimiter(ILoggingManager loggingManager, IApiLogger apiLogger)
        {
            _loggingManager = loggingManager;
            _apiLogger = apiLogger;
            _policy = new ApiRateLimitPolicy(
                30,
                60,
                AppConstants.ApiRateLimit.MaxWait,
                AppConstants.ApiRateLimit.DefaultRetryAfter,
                AppConstants.ApiRateLimit.MaxRetryAfter);
        }

        public async Task<ApiRateLimitDecision> AcquireAsync(Uri requestUri, CancellationToken cancellationToken)
        {
            ApiRateLimitDecision decision;
            try
            {
                // Authority includes a non-default port, so two ports on one host count as
                // separate budgets.
                var host = requestUri.Authority;
                var endpoint = EndpointKey(requestUri);
                decision = _policy.Reserve(host, endpoint, _clock.Elapsed);
                TrackEpisode(host, endpoint, decision);
            }
            catch (Exception e)
            {
                // Curbing a burst is worth nothing at the cost of stalling or dropping a sync.
                _loggingManager.Error(e, nameof(AcquireAsync), nameof(ApiRateLimiter));
                return new ApiRateLimitDecision(true, TimeSpan.Zero, ApiRateLimitReason.None);
            }

            // A refused decision also carries a Wait, but only allowed calls sleep; refused ones
            // return at once for the caller to drop or defer.
            if (decision.Allowed && decision.Wait > TimeSpan.Zero)
            {
                // Cancellation throws out of here after the slot has already been reserved.
                await Task.Delay(decision.Wait, cancellationToken).ConfigureAwait(false);
            }

            return decision;
        }

        public void RecordResponse(Uri requestUri, HttpResponseMessage response)
        {
            if (requestUri == null || response == null)
            {
                return;
            }

            try
            {
                var endpoint = EndpointKey(requestUri);
                var status = (int)response.StatusCode;
                // The policy returns a hold only when the status calls for one; a null result
                // means no cooldown was set.
                var hold = _policy.RecordServerResponse(endpoint, status, ReadRetryAfter(response), _clock.Elapsed);
                if (hold is TimeSpan cooldown)
                {
                    var note = $"[ApiRateLimit] Server answered {endpoint} with HTTP {status}; " +
                               $"holding further calls to it for {cooldown.TotalSeconds:0.#}s.";
                    _loggingManager.Info(note);
                    _apiLogger.Log(note);
                }
            }
            catch (Exception e)
            {
                _loggingManager.Error(e, nameof(RecordResponse), nameof(ApiRateLimiter));
            }
        }

        /// <summary>
        /// Reads <c>Retry-After</c> whether it was sent as seconds or as an HTTP date.
        /// </summary>
        internal static TimeSpan? ReadRetryAfter(HttpResponseMessage response)
        {
            var condition = response.Headers.RetryAfter;
            if (condition == null)
            {
                return null;
            }

            if (condition.Delta is TimeSpan delta)
            {
                return delta;
            }

            // An HTTP-date Retry-After is measured from the response's own Date header, not the
            // local clock, so clock skew between machines does not change the hold. Without a Date
            // header it is ignored.
            if (condition.Date is DateTimeOffset date && response.Headers.Date is DateTimeOffset sent)
            {
                return date - sent;
            }

            return null;
        }

        /// <summary>
        /// The key of an endpoint: its host and path.
        /// </summary>
        internal static string EndpointKey(Uri requestUri)
        {
            // Query strings are left out, so calls that differ only in their parameters share one
            // key.
            return requestUri.Authority + requestUri.AbsolutePath;
        }

        /// <summary>
        /// Notes the start of a stretch of calls being shaped and its end, each into the log,
        /// and logs every call that waits or is not sent to the API log.
        /// </summary>
        private void TrackEpisode(string host, string endpoint, ApiRateLimitDecision decision)
        {
            // An unthrottled call closes any open episode for both its host and its endpoint,
            // since either could have been the scope.
            if (decision.Reason == ApiRateLimitReason.None)
            {
                EndEpisode(host);
                EndEpisode(endpoint);
                return;
            }

            // A cooldown is against one endpoint; any other is against the whole budget.
            var scope = decision.Reason == ApiRateLimitReason.ServerCooldown ? endpoint : host;
            // Only the call that creates the episode logs its start, so a burst of throttled calls
            // yields one start line.
            var started = false;
            string cause;
            // The episode table is shared by concurrent callers; logging happens after the lock is
            // released to keep it short.
            lock (_episodeLock)
            {
                if (!_episodes.TryGetValue(scope, out var episode))
                {
                    episode = new ThrottleEpisode { StartedAt = _clock.Elapsed };
                    _episodes[scope] = episode;
                    started = true;
                }

                if (decision.Allowed)
                {
                    episode.Waited++;
                }
                else
                {
                    episode.NotSent++;
                }
            }

            cause = decision.Reason == ApiRateLimitReason.ServerCooldown ? "server Retry-After" : "agent budget";
            if (started)
            {
                _loggingManager.Info($"[ApiRateLimit] Throttling calls to {scope} ({cause}).");
            }

            _apiLogger.Log(decision.Allowed
                ? $"RATE LIMIT ({cause}) => waiting {decision.Wait.TotalMilliseconds:0}ms before calling {endpoint}"
                : $"RATE LIMIT ({cause}) => NOT SENT {endpoint}; a slot frees in {decision.Wait.TotalSeconds:0.#}s");
        }

        /// <summary>
        /// Removal happens under the lock so only one caller logs the end of an episode, even when
        /// several finish it at the same moment.
        /// </summary>
        private void EndEpisode(string key)
        {
            ThrottleEpisode episode;
            lock (_episodeLock)
            {
                if (!_episodes.TryGetValue(key, out episode))
                {
                    return;
                }
                _episodes.Remove(key);
            }

            // Duration uses the monotonic stopwatch, so changes to the wall clock cannot make it
            // negative.
            var lasted = (_clock.Elapsed - episode.StartedAt).TotalSeconds;
            _loggingManager.Info($"[ApiRateLimit] Throttling of {key} ended " +
                                $"after {lasted:0.#}s: {episode.Waited} call(s) waited, {episode.NotSent} not sent.");
        }

        private sealed class ThrottleEpisode
        {
            public TimeSpan StartedAt;
            public int Waited;
            public int NotSent;
        }
    }
}
