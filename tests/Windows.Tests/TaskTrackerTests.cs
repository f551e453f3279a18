using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.DatabaseComponent;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker;
using Unity;
using Xunit;
using Tests.Shared;

namespace Windows.Tests
{
    /// <summary>
    /// This collection is named after ApplicationUnityConfig because the test registers into its
    /// static container. Tests that share that container must not run in parallel.
    /// </summary>
    [Collection(nameof(ApplicationUnityConfig))]
    public class TaskTrackerTests : IDisposable
    {
        /// <summary>
        /// The fake clock returns _now, so the test moves time by assigning offsets from T0.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 5, 6, 9, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Each test instance gets its own folder for the local database, and Dispose deletes it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "wintt-" + Guid.NewGuid().ToString("N"));
        private readonly List<TaskLogAppEntity> _events = new List<TaskLogAppEntity>();
        private DateTime _now = T0;
        private LocalDatabaseService _localDb;

        [Fact]
        public async Task PickStartSwitchBreakResumeFinishTheDayAndStartWithoutATask()
        {
            // Task-tracker-only mode, a shift all day long, one project with a task and an activity.
            var db = new InMemoryDb
            {
                UserContextAppEntity = new UserContextAppEntity { UserId = Guid.NewGuid(), FirstName = "Ann" },
                TimeSummaryAppEntity = new TimeSummaryAppEntity(),
                TrackerConfigFromServer = new TrackerConfigFromServerModel
                {
                    WorkHours = Enumerable.Range(0, 7).Select(d => new WorkingHoursModel
                    {
                        DayOfWeekEnum = d,
                        WorkStartTime = TimeSpan.Zero,
                        WorkEndTime = TimeSpan.Zero
                    }).ToList(),
                    InteractiveModeSettings = new InteractiveModeSettingsModel { AbilityToPause = true, AbilityToFinish = true },
                    TrackerSettings = new TrackerSettingsModel { TaskTrackerMode = TaskTrackerMode.TaskOnly }
                },
                TaskCache = new TaskCacheModel
                {
                    FetchedUtc = T0,
                    Projects =
                    {
                        new ProjectAppEntity
                        {
                            Id = "p1",
                            Name = "Apollo",
                            Tasks = { new TaskItemAppEntity { Id = "t1", Title = "Design", ProjectName = "Apollo" } },
                            Activities = { new ActivityTypeAppEntity { Id = "a1", Name = "Review" } }
                        }
                    }
                }
            };
            // The clock reads _now on every call, so later changes to _now are seen.
            var clock = Fake.Of<IApplicationDateTimeService>(("GetCurrentUtcDateTime", _ => new ApplicationDateTimeEntity(_now)));
            // Finishing the day reads the clock from the container.
            ApplicationUnityConfig.UnityContainer.RegisterInstance(clock);
            _localDb = new LocalDatabaseService(Fake.Of<ILoggingManager>(),
                Fake.Of<IConfigManager>(("CydaRelDBPathNew", _ => _folder), ("ProductModuleName", _ => "CydaRel.Tracker")));
            // Enqueue only records events and returns null. The lock covers calls made from
            // background work.
            var sync = Fake.Of<ITaskEventBatchSyncService>(("Enqueue", a =>
            {
                lock (_events) _events.Add((TaskLogAppEntity)a[0]);
                return null;
            }));
            var cache = new TaskCacheService(db);
            var service = new TaskTrackerService(Fake.Of<ILoggingManager>(), db, _localDb, clock, cache, sync,
                Fake.Of<IDayActivitySummaryService>(), Fake.Of<IActivityController>(), Fake.Of<ITimeSummaryCalculationEngine>());
            // Recovery must finish before the first task starts.
            await WaitForStartupRecovery(service);
            var tracker = new TaskTrackerViewModel(service, cache, Fake.Of<ITaskPrefetchService>(), sync, db, null);
            var welcome = new WelcomeControlViewModel(db, null, null, null, tracker, service);

            // Pick the project, then its task.
            tracker.Projects.Single().SelectCommand.Execute(null);
            Assert.Equal("Apollo", tracker.PickerSelectedProjectName);
            tracker.VisibleRows.Single(r => r.Title == "Design").StartCommand.Execute(null);
            await WaitUntil(() => welcome.Mode3StatusText == "Working : Design");
            await WaitForMarker(m => m.LastTaskId == "t1");

            // A minute later, switch to the project's activity.
            _now = T0.AddSeconds(60);
            tracker.ActivityRows.Single().StartCommand.Execute(null);
            await WaitUntil(() => welcome.Mode3StatusText == "Working : Apollo · Review");
            Assert.True(tracker.ActivityRows.Single().IsRunning);
            // The task ran from T0 to T0+60 s, which gives 60 accumulated seconds.
            await WaitForMarker(m => m.LastProjectId == "p1" && m.LastActivityTypeId == "a1" && m.Mode3AccumulatedSeconds == 60);

            // A break after two minutes, back after thirty seconds, a break again after another
            // minute, and the day finished during it.
            _now = T0.AddSeconds(180);
            welcome.Mode3PauseCommand.Execute(null);
            Assert.Equal("Paused : Apollo · Review", welcome.Mode3StatusText);
            _now = T0.AddSeconds(210);
            welcome.Mode3ResumeCommand.Execute(null);
            Assert.True(welcome.IsMode3TaskRunning);
            _now = T0.AddSeconds(270);
            welcome.Mode3PauseCommand.Execute(null);
            Assert.True(welcome.IsMode3FinishVisible);
            welcome.Mode3FinishCommand.Execute(null);
            await WaitUntil(() => ((ITaskTrackerMemory)db).CurrentTaskSession == null);
            // The finish time is the clock reading when Finish ran: T0+270 s.
            Assert.Equal(T0.AddSeconds(270), db.TimeSummaryAppEntity.FinishDateTimeEntity.RunningDateTime);
            Assert.True(tracker.IsPlayAStartAfterDayFinish);
            // 60 s on the task and 180 s on the activity; the breaks are not counted.
            await WaitForMarker(m => m.Mode3AccumulatedSeconds == 240);

            // Start without a task.
            Assert.True(welcome.CanStartWithoutTask);
            welcome.StartWithoutTaskCommand.Execute(null);
            await WaitUntil(() => welcome.Mode3StatusText == "Running without any task");
            await WaitForMarker(m => m.LastSessionWasNoTask);

            List<TaskLogAppEntity> events;
            lock (_events) events = _events.ToList();
            // The expected events are: Start t1, then Stop t1 at the switch, Start a1, Pause,
            // Resume, Pause, Stop at the day's finish, and Start without a task.
            Assert.Equal(new[]
            {
                TaskEventType.Start, TaskEventType.Stop, TaskEventType.Start, TaskEventType.Pause,
                TaskEventType.Resume, TaskEventType.Pause, TaskEventType.Stop, TaskEventType.Start
            }, events.Select(e => e.Type));
            // The switch stops the task with 60 s accumulated.
            Assert.Equal(("t1", 60L), (events[1].TaskId, events[1].AccumulatedSeconds));
            Assert.Equal(("a1", TaskPauseReason.UserBreak), (events[3].ActivityTypeId, events[3].Reason));
            // The activity worked 60→180 s and 210→270 s, 180 s in all; the finish stops it with
            // reason DayFinished.
            Assert.Equal((TaskPauseReason.DayFinished, 180L), (events[6].Reason, events[6].AccumulatedSeconds));
            // A start without a task carries no ProjectAreaId.
            Assert.Null(events[7].ProjectAreaId);
        }

        public void Dispose()
        {
            try
            {
                // The connection is closed before the folder is deleted, since an open database
                // file can block deletion. The wait is capped at 5 s, and errors are swallowed so
                // cleanup never fails a test.
                _localDb?.SqlLiteAsyncConnection?.CloseAsync().Wait(TimeSpan.FromSeconds(5));
                Directory.Delete(_folder, true);
            }
            catch
            {
            }
        }

        private static async Task WaitForStartupRecovery(TaskTrackerService service)
        {
            // Recovery reads the session table in the background; a session started before it
            // finishes would be taken for a crashed one.
            var recovery = (TaskCompletionSource<bool>)typeof(TaskTrackerService)
                .GetField("_recoveryCompletedTcs", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(service);
            // WaitAsync throws TimeoutException if recovery takes longer than 10 s.
            await recovery.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        private Task WaitForMarker(Func<TaskTrackerDayMarkerDbEntity, bool> condition)
        {
            return WaitUntil(async () =>
            {
                var rows = await _localDb.TaskTrackerDayMarkersTable.ToListAsync();
                // There must be exactly one marker row, and the condition is checked against that
                // row.
                return rows.Count == 1 && condition(rows[0]);
            });
        }

        private static Task WaitUntil(Func<bool> condition) => WaitUntil(() => Task.FromResult(condition()));

        private static async Task WaitUntil(Func<Task<bool>> condition)
        {
            // 100 tries at 50 ms apart make about 5 s, which matches the failure message.
            for (var i = 0; i < 100; i++)
            {
                if (await condition()) return;
                await Task.Delay(50);
            }
            Assert.Fail("Condition not met within 5 s.");
        }
    }
}
