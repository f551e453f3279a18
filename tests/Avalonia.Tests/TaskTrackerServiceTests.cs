using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using CydaRel.Tracker.Avalonia.ViewComponent.Views;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using Stubs.TrackerServer;
using Unity;
using Xunit;
using static Avalonia.Tests.TrackerWindowTests;
using static Avalonia.Tests.TrackingScreensTests;

namespace Avalonia.Tests
{
    /// <summary>
    /// The task tracker as the tracker's start runs it: created once the user signs in, its events read back from the
    /// stand-in after a flush. The Manual-mode stand-in is the shipped configuration with the task tracker in Manual
    /// mode and working hours all day, every day.
    /// </summary>
    public class TaskTrackerServiceTests
    {
        private static IUnityContainer Container => ApplicationUnityConfig.UnityContainer;

        /// <summary>
        /// The in-memory database also serves as the task tracker's memory; the cast throws if the
        /// resolved one does not.
        /// </summary>
        private static ITaskTrackerMemory Memory => (ITaskTrackerMemory)Container.Resolve<IInMemoryDb>();

        [AvaloniaFact]
        public async Task SignIn_StartsTheTaskTracker_WhichStopsTheSessionOfAKilledRun()
        {
            var server = await StartServerAsync();
            try
            {
                var (window, killedId, _) = await SignInOverAKilledSessionAsync(server);

                // Event types arrive as numbers and are compared as ints.
                await WaitForAsync(() => Events(server).Any(e => (string)e["sessionId"] == killedId.ToString() && (int)e["type"]! == (int)TaskEventType.Stop));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task TheStopOfAKilledSession_ReachesTheServerAsUtc()
        {
            var server = await StartServerAsync();
            try
            {
                var (window, killedId, lastAlive) = await SignInOverAKilledSessionAsync(server);

                await WaitForAsync(() => Events(server).Any(e => (string)e["sessionId"] == killedId.ToString()));
                var stop = (string)Events(server).Single(e => (string)e["sessionId"] == killedId.ToString())["occurredUtc"]!;
                // RoundtripKind reads a "Z" suffix as Utc kind. A string without an offset would
                // parse as Unspecified and fail the next check.
                var occurred = DateTime.Parse(stop, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                Assert.Equal(DateTimeKind.Utc, occurred.Kind);
                // The stop is stamped with the session's last proof of life, not with the time of
                // the sign-in.
                Assert.Equal(lastAlive, occurred);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task PauseAndResumeInTheWindowASecondApart_PauseAndResumeTheTask()
        {
            var server = await StartManualModeServerAsync();
            try
            {
                var (window, tracker) = await StartTaskT1Async(server);
                var home = Home(window);
                await TakeBreakAsync(window, "Lunch");
                Assert.Equal(TaskSessionState.UserPaused, Memory.CurrentTaskSession.State);

                // Within the pause's 5 s transition window (TaskTrackerService), which must not hold back the resume.
                await Task.Delay(TimeSpan.FromSeconds(1));
                Click(window, PauseOrResumeImage(home));
                await WaitForAsync(() => Shows(home, "Working"));

                Assert.Equal(TaskSessionState.Running, Memory.CurrentTaskSession.State);
                await tracker.StopAsync("test");
                await FlushAsync();
                // Exactly these four events, in this order; an extra or repeated event fails.
                Assert.Equal(new[] { TaskEventType.Start, TaskEventType.Pause, TaskEventType.Resume, TaskEventType.Stop },
                             Events(server).Select(e => (TaskEventType)(int)e["type"]!));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task ABreakForAReason_TellsTheServerWhetherItIsWorking()
        {
            var server = await StartManualModeServerAsync();
            try
            {
                var (window, tracker) = await StartTaskT1Async(server);
                await TakeBreakAsync(window, "Lunch");
                await tracker.StopAsync("test");
                await FlushAsync();

                var pause = Events(server).Single(e => (int)e["type"]! == (int)TaskEventType.Pause);
                Assert.Equal("Lunch break", (string)pause["reasonName"]);
                // The cast to bool? makes a missing field null, and Assert.False fails on null.
                Assert.False((bool?)pause["isWorkingReason"]);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task TheFirstStart_CarriesItsTimeSheetDate()
        {
            var server = await StartManualModeServerAsync();
            try
            {
                var (window, tracker) = await StartTaskT1Async(server);
                await tracker.StopAsync("test");
                await FlushAsync();

                var start = Events(server).Single(e => (int)e["type"]! == (int)TaskEventType.Start);
                // Only the date part is compared.
                Assert.Equal(DateTime.UtcNow.Date, DateTime.Parse((string)start["timeSheetDate"]!).Date);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        /// <summary>
        /// Leaves a session of the stand-in's user in the tracker's local database, as a run killed a minute after its
        /// last proof of life leaves it, then signs in. Returns the window, the session's id and its last proof of life.
        /// </summary>
        private static async Task<(Window, Guid, DateTime)> SignInOverAKilledSessionAsync(TrackerServer server)
        {
            var window = OpenTrackerWindow();
            var killedId = Guid.NewGuid();
            // The time is cut to whole seconds so that it compares equal after the server's round
            // trip. For example, 12:34:56.789 becomes 12:34:56.
            var lastAlive = new DateTime(DateTime.UtcNow.AddMinutes(-1).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            await Container.Resolve<ILocalDatabaseService>().InsertOrReplaceAsync(new TaskSessionDbEntity
            {
                Id = killedId,
                UserId = server.Users[0].UserId.ToString(),
                TaskId = "T-1",
                StartedUtc = lastAlive.AddMinutes(-10),
                LastPersistedUtc = lastAlive,
                StartedInMode = (byte)TaskTrackerMode.Manual,
                State = (int)TaskSessionState.Running
            });
            await LoginAsync(window, server.Users[0].UserName, server.Users[0].Password);
            // The stop must be queued before the flush; a flush taken earlier would send nothing.
            await WaitForAsync(() => Container.Resolve<ITaskEventBatchSyncService>().PendingCount > 0);
            await FlushAsync();
            return (window, killedId, lastAlive);
        }

        /// <summary>
        /// Signs in with the subscription active and starts task T-1 on the tracker's own task tracker.
        /// </summary>
        private static async Task<(Window, ITaskTrackerService)> StartTaskT1Async(TrackerServer server)
        {
            server.SetSubscriptionActive(true);
            var window = OpenTrackerWindow();
            await LoginAsync(window, server.Users[0].UserName, server.Users[0].Password);
            // The tracker waits for the server's configuration, so StartAsync runs in the server's
            // Manual mode.
            await WaitForAsync(() => Visible<PauseOrResumeControl>(window) && Container.Resolve<IInMemoryDb>().TrackerConfigFromServer != null);
            var tracker = Container.Resolve<ITaskTrackerService>();
            await tracker.StartAsync("T-1");
            // The ?. turns a missing session into an assert failure instead of a
            // NullReferenceException.
            Assert.Equal(TaskSessionState.Running, Memory.CurrentTaskSession?.State);
            return (window, tracker);
        }

        /// <summary>
        /// Pauses from the tracker's home for the break reason given, as the user does.
        /// </summary>
        private static async Task TakeBreakAsync(Window window, string reason)
        {
            var home = Home(window);
            // The pause image offers the break options only while Working shows.
            await WaitForAsync(() => Shows(home, "Working"));
            Click(window, PauseOrResumeImage(home));
            var options = home.GetLogicalDescendants().OfType<BreakOptionsControl>().Single();
            await WaitForAsync(() => options.IsEffectivelyVisible);
            // The reason is picked before Take Break, since it is sent with the pause event.
            await PickAsync(options.FindControl<ComboBox>("BreakReason")!, reason);
            Click(window, Tile(options, "Take Break"));
            await WaitForAsync(() => Shows(home, "On Break"));
        }

        private static Task FlushAsync() => Container.Resolve<ITaskEventBatchSyncService>().FlushAsync();

        /// <summary>
        /// Every task event the stand-in received, in order.
        /// </summary>
        private static JsonNode[] Events(TrackerServer server) =>
            server.Events.SelectMany(e => e.Body!.AsArray()).Select(e => e!).ToArray();

        private static async Task<TrackerServer> StartManualModeServerAsync()
        {
            var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "tracker-server.json")))!;
            var configuration = settings["configuration"]!;
            // The mode is written as its number.
            configuration["trackerSettings"]!["taskTrackerMode"] = (int)TaskTrackerMode.Manual;
            configuration["workHours"] = new JsonArray(Enumerable.Range(0, 7).Select(day => (JsonNode)new JsonObject
            {
                ["dayOfWeekEnum"] = day,
                ["workStartTime"] = "00:00:00",
                ["workEndTime"] = "00:00:00",
                ["isWorkingDay"] = true
            }).ToArray());
            // A fresh name per call keeps concurrent servers from sharing a settings file.
            var path = Path.Combine(Path.GetTempPath(), "cydarel-tracker-server-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, settings.ToJsonString());
            try
            {
                return await StartServerAsync(path);
            }
            finally
            {
                // The file is deleted once the start returns, even if the start fails. The server
                // has read it by then.
                File.Delete(path);
            }
        }
    }
}
