using System;
using CydaRel.Tracker.Core.ServerComponent;
using Xunit;

namespace Core.Tests
{
    public class UploadRetryPolicyTests
    {
        [Fact]
        public void BackoffDoublesFromOneMinuteAndStopsAtHalfAnHour()
        {
            // Zero failures give no delay. After that the delay starts at 60 s and doubles:
            // attempt 5 is 60 × 2⁴ = 960 s, and attempt 6 (1920 s) is capped at 1800 s.
            Assert.Equal(TimeSpan.Zero, UploadRetryPolicy.GetBackoffDelay(0));
            Assert.Equal(TimeSpan.FromSeconds(960), UploadRetryPolicy.GetBackoffDelay(5));
            Assert.Equal(TimeSpan.FromSeconds(1800), UploadRetryPolicy.GetBackoffDelay(6));
        }
    }
}
