/*
 * Keeps an application UTC clock anchored to the server's time. A server timestamp is fetched once
 * and stored as a baseline, together with the local UTC time and a restarted stopwatch. After
 * that, GetCurrentUtcDateTime adds the stopwatch's elapsed time to the baseline. Fetching can
 * happen in three ways: as one direct call, as a background retry loop that only one caller can
 * start at a time (FetchServerDateTimeAsync), or as a loop the caller waits on for a bounded time
 * (RefreshServerTimeWithTimeout). When the wall clock and the stopwatch drift apart, a single
 * correction task re-fetches the baseline. The lock and the two flags make sure that only one
 * fetch cycle and one correction run at once.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ConfigComponent
{
    public class ApplicationDateTimeService : IApplicationDateTimeService
    {
        private readonly IApiWrapper _apiWrapper;
        private readonly ILoggingManager _loggingManager;
        private readonly INetworkCheckingService _networkCheckingService;

        /// <summary>
        /// Restarted at every successful baseline, so its elapsed time always measures from the
        /// moment _serverTime was stored.
        /// </summary>
        private Stopwatch _timeTickerStopWatch;
        /// <summary>
        /// Local UTC wall-clock time taken at the same moment as the baseline; it is compared
        /// against the stopwatch to detect changes to the system clock.
        /// </summary>
        private DateTime _localTime;
        /// <summary>
        /// Stays null until the first successful server fetch; IsServerTimeSet reports this.
        /// </summary>
        private DateTime? _serverTime;
        /// <summary>
        /// Set to 1 with Interlocked while a drift correction runs, and reset to 0 when it ends.
        /// </summary>
        private int _utcCorrectionInProgress = 0;
        /// <summary>
        /// Guards the three baseline fields so that readers never see a mix of an old and a new
        /// baseline; it also guards the check-and-set of FetchCycleRunning.
        /// </summary>
        private readonly object _baselineLock = new object();

        public ApplicationDateTimeService(IApiWrapper apiWrapper, ILoggingManager loggingManager, INetworkCheckingService networkCheckingService)
        {
            _apiWrapper = apiWrapper;
            _loggingManager = loggingManager;
            _networkCheckingService = networkCheckingService;
            _timeTickerStopWatch = new Stopwatch();
            _timeTickerStopWatch.Start();
            _localTime = DateTime.UtcNow;
        }


        public bool IsServerTimeSet => _serverTime != null;

        public bool FetchCycleRunning
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts a background fetch cycle, or joins one that is already running, and polls it
        /// every 500 ms for at most 30 polls (about 15 seconds). For example, if the cycle ends
        /// after three delays, waitCounter is 27 and the log reports 3 attempts. The fetch keeps
        /// running in the background after a timeout.
        /// </summary>
        public async Task RefreshServerTimeWithTimeout()
        {
            _loggingManager.Enter($"{nameof(ApplicationDateTimeService)} {nameof(RefreshServerTimeWithTimeout)}");
            FetchServerDateTimeAsync();
            int waitCounter = 30;
            while (FetchCycleRunning && waitCounter > 0)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(500)).ConfigureAwait(false);
                waitCounter--;
            }

            if (!FetchCycleRunning)
            {
                _loggingManager.Info($"Successfully refreshed server date time after {30 - waitCounter} attempts.");
            }
            else
            {
                _loggingManager.Error("Unable to fetch the server time after 30 attempts.");
            }
            _loggingManager.Exit(nameof(RefreshServerTimeWithTimeout), nameof(ApplicationDateTimeService));
        }

        /// <summary>
        /// Makes one request for the server's UTC time. It returns true only when the JSON response
        /// has a "data" value that parses as a DateTime. It returns false when the network is
        /// unavailable, when the response is empty or has no data, and when any exception is
        /// thrown.
        /// </summary>
        public async Task<bool> SetTheTimeBaseLineFromTheServer()
        {
            try
            {
                _loggingManager.Enter(nameof(SetTheTimeBaseLineFromTheServer), nameof(ApplicationDateTimeService));

                _loggingManager.Debug("Fetching UTC datetime from server");
                var responseString = await _apiWrapper.GetUtcTime(serverUtc: _serverTime, localUtc: _localTime).ConfigureAwait(false);

                if (string.Compare(responseString, "NetworkNotAvailable", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _loggingManager.Debug("Failed to fetch UTC date time from server: NetworkNotAvailable");
                    return false;
                }

                if (!string.IsNullOrEmpty(responseString))
                {
                    _loggingManager.Info("SetDateTimeHelper Response: " + responseString);
                    var jsonObject = JObject.Parse(responseString);
                    DateTime? dt = jsonObject.GetValue("data")?.Value<DateTime>();
                    if (dt != null)
                    {
                        // All three baseline values are replaced together under the lock, so
                        // GetCurrentUtcDateTime always pairs a server time with its matching local
                        // time and stopwatch.
                        lock (_baselineLock)
                        {
                            _serverTime = dt.Value;
                            _localTime = DateTime.UtcNow;
                            _timeTickerStopWatch = new Stopwatch();
                            _timeTickerStopWatch.Start();
                        }
                        _loggingManager.Info($"Fetched UTC datetime from server");
                        return true;
                    }
                }

                _loggingManager.Info("NULL or Empty response for SetDateTimeHelper call");
            }
            catch (Exception e)
            {
                _loggingManager.Error(e, nameof(SetTheTimeBaseLineFromTheServer), nameof(ApplicationDateTimeService));
                _loggingManager.Exit("_applicationDateTimeService.SetTheTimeBaseLineFromTheServer()");
            }
            finally
            {
                _loggingManager.Exit(nameof(SetTheTimeBaseLineFromTheServer), nameof(ApplicationDateTimeService));
            }
            return false;
        }

        /// <summary>
        /// Returns the server baseline plus the stopwatch's elapsed time. It cross-checks this
        /// against the baseline plus the wall-clock delta. For example, with a baseline of 12:00:00
        /// and 5 s elapsed, a system clock moved forward by 60 s gives 12:01:05 against 12:00:05.
        /// That is a 60 s gap, which is over the 10 s limit, so a background correction is started
        /// while the stopwatch value is still returned.
        /// </summary>
        public ApplicationDateTimeEntity GetCurrentUtcDateTime()
        {
            DateTime? serverTime;
            DateTime localTime;
            long elapsedMs;
            lock (_baselineLock)
            {
                serverTime = _serverTime;
                localTime = _localTime;
                elapsedMs = _timeTickerStopWatch.ElapsedMilliseconds;
            }
            if (serverTime != null)
            {
                var stopWatchBasedTime = serverTime.Value.AddMilliseconds(elapsedMs);
                var currentUtcTime = DateTime.UtcNow;
                var localTimeBasedDateTime = serverTime.Value + (currentUtcTime - localTime);
                var timeDifference = Math.Abs((localTimeBasedDateTime - stopWatchBasedTime).TotalSeconds);
                if (timeDifference > 10)
                {
                    _loggingManager.Info($"TimedifferenceOccur for utc, _serverTime=> {_serverTime}, StopwatchBasedUtc=> {stopWatchBasedTime}, LocalTimeBasedUtc=> {localTimeBasedDateTime}, currentUtc=> {currentUtcTime}");
                    TriggerToCorrectUtcTime();
                }
                return new ApplicationDateTimeEntity(stopWatchBasedTime);
            }
            // Without any server baseline, the result falls back to the local UTC time taken at
            // construction plus the stopwatch's elapsed time.
            _loggingManager.Error("Should not have come here. There should have been date that has already been setup here.");
            return new ApplicationDateTimeEntity(localTime.AddMilliseconds(elapsedMs));
        }

        /// <summary>
        /// Retries SetTheTimeBaseLineFromTheServer with a 100 ms pause between attempts until one
        /// succeeds. The number of attempts has no limit.
        /// </summary>
        public async Task BlockingFetchServerDateTime()
        {
            try
            {
                _loggingManager.Enter(nameof(BlockingFetchServerDateTime), nameof(ApplicationDateTimeService));
                bool result = false;
                while (result == false)
                {
                    _loggingManager.Info("Trying to fetch the date time.");
                    result = await SetTheTimeBaseLineFromTheServer().ConfigureAwait(false);
                    _loggingManager.Info($"Fetched the date time as {_serverTime}");
                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                }
            }
            catch (Exception e)
            {
                _loggingManager.Error(e);
            }
            finally
            {
                _loggingManager.Exit(nameof(BlockingFetchServerDateTime), nameof(ApplicationDateTimeService));
            }
        }

        /// <summary>
        /// Starts the retry loop on the thread pool and returns at once. The check-and-set under
        /// the lock lets only one cycle run, and later callers return early. FetchCycleRunning is
        /// cleared in the finally block, which is what RefreshServerTimeWithTimeout polls for.
        /// </summary>
        public void FetchServerDateTimeAsync()
        {
            try
            {
                _loggingManager.Enter(nameof(FetchServerDateTimeAsync), nameof(ApplicationDateTimeService));

                lock (_baselineLock)
                {
                    if (FetchCycleRunning)
                    {
                        return;
                    }
                    FetchCycleRunning = true;
                }

                _loggingManager.Info("Attempting to do a fetch of the server date time async.");

                Task.Run(async () =>
                    {
                        try
                        {
                            await BlockingFetchServerDateTime().ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            _loggingManager.Error(e);
                        }
                        finally
                        {
                            FetchCycleRunning = false;
                        }
                    })
                    .ContinueWith((_) => { })
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex);
            }
            finally
            {
                _loggingManager.Exit(nameof(FetchServerDateTimeAsync), nameof(ApplicationDateTimeService));
            }
        }
        private void TriggerToCorrectUtcTime()
        {
            // Only the caller that moves the flag from 0 to 1 starts a correction task; calls made
            // while one is in progress return at once.
            if (Interlocked.CompareExchange(ref _utcCorrectionInProgress, 1, 0) != 0)
            {
                return;
            }

            var taskIgnored = Task.Run(async () =>
            {
                try
                {
                    await TriggeringForUtc().ConfigureAwait(false);
                }
                finally
                {
                    Interlocked.Exchange(ref _utcCorrectionInProgress, 0);
                }
            });
        }
        /// <summary>
        /// Tries one direct fetch first. If that fails, it falls back to the background cycle with
        /// its bounded wait.
        /// </summary>
        private async Task TriggeringForUtc()
        {
            try
            {
                if (await SetTheTimeBaseLineFromTheServer().ConfigureAwait(false))
                {
                    _loggingManager.Info("At first time the call to getutc succeeded..");
                    return;
                }
                _loggingManager.Info("Direct getutc fialed, so try with timeout");
                await RefreshServerTimeWithTimeout().ConfigureAwait(false);
                _loggingManager.Info("RefreshServerTimeWithTimeout done at TriggerToCorrectUtcTime");

            }
            finally
            {
                _loggingManager.Info("Exiting from TriggerToCorrectUtcTime()");
            }
        }
    }
}
