using System;
using System.Collections.Generic;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// The pure decision model behind the agent's client-side rate limit: a token bucket per
    /// host, and 429/503s arming a Retry-After cooldown per endpoint that delays or refuses
    /// calls before they are sent.
    /// Times are offsets from an arbitrary fixed origin; no clock and no I/O, so the model
    /// tests at full speed.
    /// </summary>
    public sealed class ApiRateLimitPolicy
    {
        private const int TooManyRequests = 429;
        private const int ServiceUnavailable = 503;
        private static readonly TimeSpan MinRetryAfter = TimeSpan.FromSeconds(1);

        private readonly double _burstSize;
        private readonly double _tokensPerSecond;
        private readonly TimeSpan _maxWait;
        private readonly TimeSpan _defaultRetryAfter;
        private readonly TimeSpan _maxRetryAfter;
        private readonly object _lock = new object();
        /// <summary>
        /// Hosts are keyed case-insensitively, so differently cased spellings of one host share a
        /// single bucket.
        /// </summary>
        private readonly Dictionary<string, HostBucket> _buckets = new Dictionary<string, HostBucket>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, TimeSpan> _cooldownUntil = new Dictionary<string, TimeSpan>(StringComparer.OrdinalIgnoreCase);

        public ApiRateLimitPolicy(int burstSize, int requestsPerMinute, TimeSpan maxWait, TimeSpan defaultRetryAfter, TimeSpan maxRetryAfter)
        {
            _burstSize = Math.Max(1, burstSize);
            // A rate below one per minute is raised to one; for example 30 per minute refills 0.5
            // tokens a second.
            _tokensPerSecond = Math.Max(1, requestsPerMinute) / 60.0;
            _maxWait = maxWait < TimeSpan.Zero ? TimeSpan.Zero : maxWait;
            _maxRetryAfter = maxRetryAfter < MinRetryAfter ? MinRetryAfter : maxRetryAfter;
            // The default cooldown is clamped only after the maximum is settled, so it can never
            // exceed that maximum.
            _defaultRetryAfter = Clamp(defaultRetryAfter, MinRetryAfter, _maxRetryAfter);
        }

        /// <summary>
        /// Reserve the call at virtual time <paramref name="now"/>: refuse it outright when the
        /// host bucket and the endpoint cooldown need more than maxWait, otherwise debit the
        /// bucket and report how long the caller must wait (0 for immediate calls).
        /// </summary>
        public ApiRateLimitDecision Reserve(string host, string endpoint, TimeSpan now)
        {
            lock (_lock)
            {
                HostBucket bucket;
                if (!_buckets.TryGetValue(host, out bucket))
                {
                    // A host seen for the first time starts with a full burst.
                    bucket = new HostBucket { Tokens = _burstSize, LastRefill = now };
                    _buckets[host] = bucket;
                }
                // A time earlier than the last refill adds nothing and leaves the refill mark
                // alone, so the bucket never moves backwards.
                if (now > bucket.LastRefill)
                {
                    // With a burst of 5 and 0.5 tokens a second, 4 idle seconds after reaching 2
                    // tokens give min(5, 2 + 2) = 4.
                    bucket.Tokens = Math.Min(_burstSize, bucket.Tokens + (now - bucket.LastRefill).TotalSeconds * _tokensPerSecond);
                    bucket.LastRefill = now;
                }

                var cooldownWait = TimeSpan.Zero;
                if (_cooldownUntil.TryGetValue(endpoint, out var cooldown))
                {
                    if (cooldown > now)
                    {
                        cooldownWait = cooldown - now;
                    }
                    else
                    {
                        // Lapsed: forget it, remembered cooldowns must not accumulate over a long session.
                        _cooldownUntil.Remove(endpoint);
                    }
                }

                // Tokens may go negative. At -1 with 0.5 tokens a second, the next call waits (1 +
                // 1) / 0.5 = 4 seconds, so waits queue up behind earlier reservations.
                var projectedTokens = bucket.Tokens - 1;
                var bucketWait = projectedTokens >= 0 ? TimeSpan.Zero : TimeSpan.FromSeconds(-projectedTokens / _tokensPerSecond);
                // Cooldown and bucket waits run at the same time, so the caller waits only for the
                // longer of the two.
                var wait = cooldownWait > bucketWait ? cooldownWait : bucketWait;
                var reason = wait == TimeSpan.Zero
                    ? ApiRateLimitReason.Allowed
                    : cooldownWait >= bucketWait ? ApiRateLimitReason.ServerCooldown : ApiRateLimitReason.HostBudget;

                // A refused call returns before the debit, so it spends no token.
                if (wait > _maxWait)
                {
                    return new ApiRateLimitDecision(false, wait, reason);
                }

                bucket.Tokens = projectedTokens;
                return new ApiRateLimitDecision(true, wait, reason);
            }
        }

        /// <summary>
        /// Apply a response. 429 arms the cooldown (the server Retry-After when it gave one, the
        /// safe default otherwise); a 503 only does so when it carried Retry-After.
        /// Returns the cooldown applied, else null.
        /// </summary>
        public TimeSpan? RecordServerResponse(string endpoint, int statusCode, TimeSpan? retryAfter, TimeSpan now)
        {
            var isTooManyRequests = statusCode == TooManyRequests;
            // A 503 without Retry-After leaves the cooldown unarmed, because it gives no evidence
            // of a rate limit.
            if (!isTooManyRequests && !(statusCode == ServiceUnavailable && retryAfter.HasValue))
            {
                return null;
            }

            // A server value is clamped between one second and the maximum, so a zero or huge
            // Retry-After cannot disable or freeze the endpoint.
            var cooldown = retryAfter.HasValue ? Clamp(retryAfter.Value, MinRetryAfter, _maxRetryAfter) : _defaultRetryAfter;
            lock (_lock)
            {
                var until = now + cooldown;
                // Only a later end time replaces a stored one, so a short Retry-After never cuts a
                // longer cooldown that is still running.
                if (!_cooldownUntil.TryGetValue(endpoint, out var existing) || existing < until)
                {
                    _cooldownUntil[endpoint] = until;
                }
            }
            return cooldown;
        }

        private static TimeSpan Clamp(TimeSpan value, TimeSpan min, TimeSpan max)
            => value < min ? min : value > max ? max : value;

        private sealed class HostBucket
        {
            public double Tokens;
            public TimeSpan LastRefill;
        }
    }
}
