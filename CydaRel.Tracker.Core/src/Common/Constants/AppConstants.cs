using System;

namespace CydaRel.Tracker.Core.Common.Constants
{
    public static class AppConstants
    {
        /// <summary>
        /// Lower-case part of the silent installer's bundle and log file names.
        /// </summary>
        public const string SilentInstallerFileName = "cydarelsilentinstaller";

        /// <summary>
        /// Bounds of the client-side rate limit (see ApiRateLimitPolicy).
        /// </summary>
        public static class ApiRateLimit
        {
            /// <summary>
            /// Longest a call may be held before sending; a longer wait refuses it instead.
            /// </summary>
            public static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(15);

            /// <summary>
            /// Cooldown armed by a 429 that carried no Retry-After.
            /// </summary>
            public static readonly TimeSpan DefaultRetryAfter = TimeSpan.FromSeconds(60);

            /// <summary>
            /// Upper bound of any server Retry-After.
            /// </summary>
            public static readonly TimeSpan MaxRetryAfter = TimeSpan.FromMinutes(10);
        }
    }
}
