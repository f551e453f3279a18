using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common;
using Xunit;
using Tests.Shared;

namespace Core.Tests
{
    public class ApiRateLimitTests
    {
        [Fact]
        public void ARefusedCallSpendsNoToken()
        {
            // Burst of one, one token a second, at most 1.5 s of waiting.
            var policy = new ApiRateLimitPolicy(1, 60, TimeSpan.FromSeconds(1.5), TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(5));

            // The first call spends the burst token.
            Assert.Equal(ApiRateLimitReason.Allowed, policy.Reserve("host", "host/a", TimeSpan.Zero).Reason);
            // The second call at the same instant is queued for the next token, 1 s away.
            var queued = policy.Reserve("host", "host/a", TimeSpan.Zero);
            Assert.True(queued.Allowed);
            Assert.Equal(TimeSpan.FromSeconds(1), queued.Wait);
            Assert.Equal(ApiRateLimitReason.HostBudget, queued.Reason);
            // A third would need 2 s, beyond the 1.5 s limit, so it is refused.
            Assert.False(policy.Reserve("host", "host/a", TimeSpan.Zero).Allowed);

            // Had the refusal been debited, this call would need 2 s and be refused as well.
            var later = policy.Reserve("host", "host/a", TimeSpan.FromSeconds(1));
            Assert.True(later.Allowed);
            // The queued call took the token at 1 s, so the next one comes at 2 s: 1 s of waiting.
            Assert.Equal(TimeSpan.FromSeconds(1), later.Wait);
        }

        [Fact]
        public async Task ServerRetryAfterHoldsOnlyThatEndpointAndHeldCallsAreNotSent()
        {
            var inner = new CountingHandler();
            var apiLog = new RecordingApiLogger();
            var limiter = new ApiRateLimiter(Fake.Of<ILoggingManager>(), apiLog);
            using var client = new HttpClient(new RateLimitingHandler(limiter, inner));

            // Port 9 is never reached: CountingHandler answers in place of the network, with 429
            // and Retry-After 120 s.
            var first = await client.GetAsync("http://127.0.0.1:9/api/sync");
            // Only the query differs, so this is the same endpoint and it is held without being
            // sent.
            var held = await client.GetAsync("http://127.0.0.1:9/api/sync?page=2");
            // A different endpoint is still sent, so the hold does not cover the whole host.
            await client.GetAsync("http://127.0.0.1:9/api/other");

            Assert.Equal(HttpStatusCode.TooManyRequests, first.StatusCode);
            Assert.Equal(RateLimitingHandler.NotSentReasonPhrase, held.ReasonPhrase);
            // The held response carries the time left of the server's 120 s.
            Assert.True(held.Headers.RetryAfter.Delta > TimeSpan.FromSeconds(100));
            // The first sync call and the other endpoint; the held call never reached the handler.
            Assert.Equal(2, inner.Calls);
            // Only the held call was shaped; calls that went straight out are no throttling.
            Assert.Single(apiLog.Lines, line => line.StartsWith("RATE LIMIT"));
        }

        private sealed class RecordingApiLogger : IApiLogger
        {
            public readonly System.Collections.Generic.List<string> Lines = new();
            public bool IsEnabled { get; set; } = true;
            public void Log(string message) => Lines.Add(message);
            public void DeleteOldLogFiles() { }
        }

        /// <summary>
        /// Stands in for the network: answers every request with 429 and Retry-After 120 s.
        /// </summary>
        private sealed class CountingHandler : HttpMessageHandler
        {
            public int Calls;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Interlocked.Increment(ref Calls);
                var response = new HttpResponseMessage(HttpStatusCode.TooManyRequests) { RequestMessage = request };
                response.Headers.RetryAfter = new RetryConditionHeaderValue(TimeSpan.FromSeconds(120));
                return Task.FromResult(response);
            }
        }
    }
}
