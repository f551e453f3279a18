using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Enums;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.DatabaseComponent;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using Xunit;
using Tests.Shared;

namespace Core.Tests
{
    /// <summary>
    /// Each test gets its own temporary folder, user id, clock and in-memory database. Dispose
    /// removes the folder.
    /// </summary>
    public class TaskTrackerServiceTests : IDisposable
    {
        /// <summary>
        /// A fixed UTC start. Every clock value in the tests is an offset from it, so the expected
        /// durations are exact seconds.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 5, 6, 9, 0, 0, DateTimeKind.Utc);

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tts-" + Guid.NewGuid().ToString("N"));
        private readonly Guid _userId = Guid.NewGuid();
        /// <summary>
        /// The service reads time only from this clock. The tests move it by setting Now, never by
        /// waiting.
        /// </summary>
        private readonly TestClock _clock = new TestClock { Now = T0 };
        /// <summary>
        /// Captures every event the service enqueues, with its persist flag, for the ordered checks
        /// at the end.
        /// </summary>
        private readonly RecordingBatchSync _sync = new RecordingBatchSync();
        private readonly InMemoryDb _db;
        private readonly LocalDatabaseService _localDb;

        public TaskTrackerServiceTests()
        {
            // One all-day shift on every day, Manual mode, a signed-in user.
            _db = new InMemoryDb
            {
                UserContextAppEntity = new UserContextAppEntity { UserId = _userId },
                FixedBreakTimings = new FixedBreakTimings(),
                TrackerConfigFromServer = new TrackerConfigFromServerModel
                {
                    WorkHours = Enumerable.Range(0, 7).Select(d => new WorkingHoursModel
                    {
                        DayOfWeekEnum = d,
                        WorkStartTime = TimeSpan.Zero,
                        WorkEndTime = TimeSpan.Zero
                    }).ToList(),
                    TrackerSettings = new TrackerSettingsModel { TaskTrackerMode = TaskTrackerMode.Manual }
                }
            };
            // The SQLite connection is not there on return. Each test polls for it before touching
            // the service.
            _localDb = new LocalDatabaseService(Fake.Of<ILoggingManager>(), new TestConfig { DataPath = _folder });
        }

        [Fact]
        public async Task StartPauseResumeStopPersistsTheSessionAndReportsPausedTimeApart()
        {
            // Without this wait the service could try to write before the connection exists.
            await WaitUntil(() => _localDb.SqlLiteAsyncConnection != null);
            var service = await CreateServiceAsync();
            var transitions = new List<(TaskSessionState, TaskSessionState)>();
            // Collects every state change, to be compared in order at the end.
            service.SessionChanged += (_, e) => transitions.Add((e.PreviousState, e.NewState));

            await service.StartAsync("task-1");
            var session = ((ITaskTrackerMemory)_db).CurrentTaskSession;
            Assert.Equal(TaskSessionState.Running, session.State);
            // The row is written in the background, so it is polled rather than read once.
            var row = await WaitForRow(session.SessionId, r => r != null);
            Assert.Equal("task-1", row.TaskId);
            Assert.Equal(_userId.ToString(), row.UserId);

            _clock.Now = T0.AddSeconds(60);
            await service.PauseAsync(TaskPauseReason.UserBreak);
            await WaitForRow(session.SessionId, r => r?.PausedAtUtc == T0.AddSeconds(60));

            _clock.Now = T0.AddSeconds(90);
            await service.ResumeAsync();
            // Paused at 60 s and resumed at 90 s: 30 s are added to TotalPausedSeconds and
            // PausedAtUtc is cleared.
            await WaitForRow(session.SessionId, r => r != null && r.PausedAtUtc == null && r.TotalPausedSeconds == 30);

            _clock.Now = T0.AddSeconds(150);
            await service.StopAsync("UserStop");
            Assert.Null(((ITaskTrackerMemory)_db).CurrentTaskSession);
            // Stopping removes the session row. The stop event is what carries the result.
            Assert.Null(await ReadRow(session.SessionId));

            Assert.Equal(new[] { TaskEventType.Start, TaskEventType.Pause, TaskEventType.Resume, TaskEventType.Stop },
                         _sync.Entries.Select(e => e.Entry.Type));
            var stop = _sync.Entries.Last();
            // 150 s since start minus 30 s paused gives 120 s.
            Assert.Equal(120, stop.Entry.AccumulatedSeconds);
            Assert.True(stop.Persist);
            Assert.Equal(new[]
            {
                (TaskSessionState.Idle, TaskSessionState.Running),
                (TaskSessionState.Running, TaskSessionState.UserPaused),
                (TaskSessionState.UserPaused, TaskSessionState.Running),
                (TaskSessionState.Running, TaskSessionState.Idle)
            }, transitions);
        }

        [Fact]
        public async Task SessionLeftRunningByACrashIsStoppedAtItsLastTickAndResumed()
        {
            await WaitUntil(() => _localDb.SqlLiteAsyncConnection != null);
            var crashedId = Guid.NewGuid();
            // A row as a crash would leave it: still Running, with the last persisted tick at 600
            // s and 100 s already paused.
            await _localDb.InsertOrReplaceAsync(new TaskSessionDbEntity
            {
                Id = crashedId,
                UserId = _userId.ToString(),
                TaskId = "task-9",
                StartedUtc = T0,
                LastPersistedUtc = T0.AddSeconds(600),
                TotalPausedSeconds = 100,
                StartedInMode = (byte)TaskTrackerMode.Manual,
                State = (int)TaskSessionState.Running
            });
            // The clock is 100 s past the last tick. The recovered stop must use the tick (600 s),
            // not the present (700 s).
            _clock.Now = T0.AddSeconds(700);

            // Constructing the service is enough to run recovery; no call is made on it.
            await CreateServiceAsync();

            var stop = Assert.Single(_sync.Entries, e => e.Entry.SessionId == crashedId);
            Assert.Equal(TaskEventType.Stop, stop.Entry.Type);
            Assert.Equal(T0.AddSeconds(600), stop.Entry.OccurredUtc);
            // 600 s up to the last tick minus 100 s paused gives 500 s.
            Assert.Equal(500, stop.Entry.AccumulatedSeconds);
            Assert.True(stop.Persist);
            Assert.Null(await ReadRow(crashedId));
            // The recovered task starts again as a new session.
            await WaitUntil(() => ((ITaskTrackerMemory)_db).CurrentTaskSession?.TaskId == "task-9");
        }

        public void Dispose()
        {
            try
            {
                // Closes the connection before deleting the folder that holds its file. Any
                // failure is ignored so cleanup never fails a test.
                _localDb.SqlLiteAsyncConnection?.CloseAsync().Wait(TimeSpan.FromSeconds(5));
                Directory.Delete(_folder, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns only after startup recovery has finished. Recovery is awaited through the
        /// private field _recoveryCompletedTcs, so renaming that field breaks this lookup.
        /// </summary>
        private async Task<TaskTrackerService> CreateServiceAsync()
        {
            var service = new TaskTrackerService(Fake.Of<ILoggingManager>(), _db, _localDb, _clock,
                Fake.Of<ITaskCacheService>(), _sync, Fake.Of<IDayActivitySummaryService>(),
                Fake.Of<IActivityController>(), Fake.Of<ITimeSummaryCalculationEngine>());
            var recovery = (TaskCompletionSource<bool>)typeof(TaskTrackerService)
                .GetField("_recoveryCompletedTcs", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(service);
            // WaitAsync throws TimeoutException if recovery has not completed within 10 s.
            await recovery.Task.WaitAsync(TimeSpan.FromSeconds(10));
            return service;
        }

        private async Task<TaskSessionDbEntity> ReadRow(Guid id)
        {
            // Reads the whole table and returns null when no row has the id.
            var rows = await _localDb.TaskSessionsTable.ToListAsync();
            return rows.FirstOrDefault(r => r.Id == id);
        }

        private async Task<TaskSessionDbEntity> WaitForRow(Guid id, Func<TaskSessionDbEntity, bool> condition)
        {
            TaskSessionDbEntity row = null;
            // The assignment inside the condition keeps the last row read, so the caller gets the
            // row that satisfied it.
            await WaitUntil(async () => condition(row = await ReadRow(id)));
            return row;
        }

        private static Task WaitUntil(Func<bool> condition) => WaitUntil(() => Task.FromResult(condition()));

        private static async Task WaitUntil(Func<Task<bool>> condition)
        {
            // 100 tries at 50 ms apart, about 5 s, as the failure message says.
            for (var i = 0; i < 100; i++)
            {
                if (await condition()) return;
                await Task.Delay(50);
            }
            Assert.Fail("Condition not met within 5 s.");
        }

        /// <summary>
        /// Returns whatever Now holds. The server-time members report that time is set and do
        /// nothing.
        /// </summary>
        private sealed class TestClock : IApplicationDateTimeService
        {
            public DateTime Now { get; set; }
            public ApplicationDateTimeEntity GetCurrentUtcDateTime() => new ApplicationDateTimeEntity(Now);
            public Task BlockingFetchServerDateTime() => Task.CompletedTask;
            public bool IsServerTimeSet => true;
            public bool FetchCycleRunning => false;
            public void FetchServerDateTimeAsync() { }
            public Task RefreshServerTimeWithTimeout() => Task.CompletedTask;
            public Task<bool> SetTheTimeBaseLineFromTheServer() => Task.FromResult(true);
        }

        private sealed class RecordingBatchSync : ITaskEventBatchSyncService
        {
            /// <summary>
            /// Locked because events can arrive from background work. Entries hands out a copy, so
            /// callers can enumerate it while enqueuing goes on.
            /// </summary>
            private readonly List<(TaskLogAppEntity Entry, bool Persist)> _entries = new List<(TaskLogAppEntity, bool)>();

            public List<(TaskLogAppEntity Entry, bool Persist)> Entries
            {
                get { lock (_entries) return _entries.ToList(); }
            }

            public int PendingCount => Entries.Count;

            public void Enqueue(TaskLogAppEntity entry, bool persist = false, bool applyTimeOffset = false)
            {
                lock (_entries) _entries.Add((entry, persist));
            }

            public Task FlushAsync() => Task.CompletedTask;
        }

        /// <summary>
        /// Every path points into the test's temporary folder, so nothing outside it is written.
        /// </summary>
        private sealed class TestConfig : IConfigManager
        {
            public string DataPath { get; set; }
            public string ProductBaseFolder => "CydaRelTracker";
            public string ProductModuleName => "CydaRel.Tracker";
            public PlatformEnum RunningPlatformEnum => PlatformEnum.Linux;
            public int DefaultPausePeriod => 15;
            public string CydaRelDBPathNew => DataPath;
            public string CydaRelApiUrl => null;
            public string LogFilePath => DataPath;
            public string LogFileFullPath => Path.Combine(DataPath, "test.log");
        }
    }
}
