/*
 * Computes the wait before an upload retry: zero for zero or fewer retries, then 60 seconds
 * doubling per retry up to 1800. GetNextRetryUtc adds that wait to a given time, and IsDue says
 * whether that time has come.
 */
using System;

namespace CydaRel.Tracker.Core.ServerComponent
{
    public static class UploadRetryPolicy
    {
        public static TimeSpan GetBackoffDelay(int numberOfUploadRetries)
        {
            if (numberOfUploadRetries <= 0)
            {
                return TimeSpan.Zero;
            }

            const double initialDelaySeconds = 60;
            const double maxDelaySeconds = 1800;
            // Capping the exponent at 20 keeps Math.Pow finite; retry 6 gives 60 * 32 = 1920
            // seconds, which is cut to 1800.
            var exponent = Math.Min(numberOfUploadRetries - 1, 20);
            var seconds = initialDelaySeconds * Math.Pow(2, exponent);

            if (double.IsInfinity(seconds) || seconds > maxDelaySeconds)
            {
                seconds = maxDelaySeconds;
            }

            return TimeSpan.FromSeconds(seconds);
        }

        public static DateTime GetNextRetryUtc(DateTime nowUtc, int numberOfUploadRetries)
        {
            return nowUtc + GetBackoffDelay(numberOfUploadRetries);
        }

        public static bool IsDue(DateTime nextRetryUtc, DateTime nowUtc)
        {
            return nextRetryUtc <= nowUtc;
        }
    }
}
