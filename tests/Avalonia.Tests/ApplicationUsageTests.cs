using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using CydaRel.Tracker.Avalonia.ViewComponent.Views;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.ApplicationEventArgs;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using Stubs.TrackerServer;
using Tests.Shared;
using Unity;
using Xunit;
using static Avalonia.Tests.TrackerWindowTests;

namespace Avalonia.Tests
{
    /// <summary>
    /// The application usage the tracking tick records while the user works (the active application given by a fake
    /// IProcessUsageTracker), as the Apps and Activity tabs show it and the behaviour rule of the stand-in's
    /// configuration (xterm: at most 2 minutes a day) checks it; and the alerts the Events tab lists.
    /// </summary>
    public class ApplicationUsageTests
    {
        /// <summary>
        /// The earlier xterm span alone lasts three minutes, so the day's xterm total already
        /// exceeds a two-minute daily limit once tracking starts in xterm.
        /// </summary>
        [AvaloniaFact]
        public async Task BehaviourRule_DailyTimeExceededOverRecordedSpans_MailsTheManager()
        {
            var server = await StartServerAsync();
            try
            {
                var window = await SignInAsync(server);
                var inMemoryDb = Resolve<IInMemoryDb>();
                // The day's time summary gives the timesheet day the daily total is taken over.
                Resolve<ITimeSummaryCalculationEngine>().CalculateTimes();
                var earlier = Span("xterm", TimeSpan.FromMinutes(3));
                // These ids and the look-up word mark the span as matched by the rule. The mail's
                // ruleId is checked against this RuleId below.
                earlier.RuleId = Guid.Parse("5d0f3c1e-2b7a-4f4e-9a61-3c8e2f1b7d40");
                earlier.ApplicationId = Guid.Parse("9b2e7a14-6c3d-4e58-b1f0-7d4a2c9e8f13");
                earlier.MatchedBehaviourRuleLookUpWord = "xterm";

                // Tracking starts only after the earlier span and the time summary are in place,
                // so the first tick's total already includes the three minutes.
                await StartTrackingInAsync(window, "xterm");

                await WaitForAsync(() => server.Mails.Any(m => m.Kind == "SendActivityActionBehaviourRuleViolatedEmail"));
                // Single fails if the violation mail was sent more than once.
                var mail = server.Mails.Single(m => m.Kind == "SendActivityActionBehaviourRuleViolatedEmail").Body!;
                Assert.Equal("xterm", (string)mail["matchedDetails"]!);
                Assert.True((bool)mail["isForTimeActive"]!);
                Assert.Equal(earlier.RuleId.ToString(), (string)mail["ruleId"]!);
                var running = inMemoryDb.ActivityStreamsForSyncAppEntity.RunningActivityLogAppEntity;
                // The store must hold exactly the earlier span and the running one. Both sides are
                // sorted by id because dictionary key order is not fixed.
                Assert.Equal(new[] { earlier.Id, running.Id }.OrderBy(x => x), inMemoryDb.ActivityStreamsForSyncAppEntity.ActivityLogDbEntities.Keys.OrderBy(x => x));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task AppsTab_ListsTheDaysApplicationsLongestFirst()
        {
            var server = await StartServerAsync();
            try
            {
                var window = await SignInAsync(server);
                // Both spans are written before tracking starts. Longest first puts xterm (7
                // minutes) above firefox (5 minutes).
                Span("firefox", TimeSpan.FromMinutes(5));
                Span("xterm", TimeSpan.FromMinutes(7));
                await StartTrackingInAsync(window, "xterm");

                Tab(window, "AppSummaryBorder");

                var page = Page<AppSummaryViewControl>(window);
                await WaitForAsync(() => Texts(page).Contains("firefox"));
                // SkipWhile drops any text before the first "xterm", so the list's headers do not
                // matter.
                Assert.Equal(new[] { "xterm", "00:07:00", "firefox", "00:05:00" }, Texts(page).SkipWhile(t => t != "xterm").Take(4));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task ActivityTab_ListsTheRecordedSpan()
        {
            var server = await StartServerAsync();
            try
            {
                var window = await SignInAsync(server);
                await StartTrackingInAsync(window, "gedit");
                // The start time is turned into local time to match the time the tab shows.
                var started = Resolve<IInMemoryDb>().ActivityStreamsForSyncAppEntity.RunningActivityLogAppEntity.ApplicationStartTime.ToLocalTime();

                Tab(window, "MyActivityBorder");

                var page = Page<MyActivityControl>(window);
                await WaitForAsync(() => Texts(page).Contains("gedit"));
                // The running span has only just started, so it is expected to show a zero length.
                Assert.Equal(new[] { "gedit", started.ToString("hh:mm tt"), "00:00:00" }, Texts(page).SkipWhile(t => t != "gedit").Take(3));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task EventsTab_ListsTheHalfIdleCountdown()
        {
            var server = await StartServerAsync();
            try
            {
                var window = await SignInAsync(server);
                await StartTrackingInAsync(window, "xterm");
                var inMemoryDb = Resolve<IInMemoryDb>();
                await WaitForAsync(() => inMemoryDb.TimeSummaryAppEntity != null);

                // The last input is reported 180000 ms (3 minutes) before now. unchecked keeps the
                // uint subtraction wrapping like the 32-bit tick counter when TickCount is small
                // or negative.
                ApplicationUnityConfig.UnityContainer.RegisterInstance(Fake.Of<IInactivityInputProvider>(
                    ("GetLastInputTick", _ => (uint?)unchecked((uint)Environment.TickCount - 180000u))));
                await WaitForAsync(() => inMemoryDb.IdleConstructionIdleLogEntity != null);
                // Input at the current tick ends the idle period, so the idle log entity clears
                // and the alert remains only in the Events list.
                ApplicationUnityConfig.UnityContainer.RegisterInstance(Fake.Of<IInactivityInputProvider>(
                    ("GetLastInputTick", _ => (uint?)unchecked((uint)Environment.TickCount))));
                await WaitForAsync(() => inMemoryDb.IdleConstructionIdleLogEntity == null);

                Tab(window, "EventsBorder");

                await WaitForAsync(() => Texts(Page<TimeEventsControl>(window)).Contains("Half Idle Time Alert"));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        /// <summary>
        /// The window of 003's start, signed in as the stand-in's user once the test has set the subscription active.
        /// </summary>
        private static async Task<Window> SignInAsync(TrackerServer server)
        {
            // The subscription is set active before the window opens and signs in.
            server.SetSubscriptionActive(true);
            var window = OpenTrackerWindow();
            await LoginAsync(window, server.Users[0].UserName, server.Users[0].Password);
            await WaitForAsync(() => Visible<PauseOrResumeControl>(window) && Visible<TrackerOptionsControl>(window));
            return window;
        }

        /// <summary>
        /// Starts tracking with the application active: the tracking tick records its span at once.
        /// </summary>
        private static async Task StartTrackingInAsync(Window window, string application)
        {
            // A later RegisterInstance of the same type replaces the earlier fake for every later
            // Resolve.
            ApplicationUnityConfig.UnityContainer.RegisterInstance(Fake.Of<IProcessUsageTracker>(
                ("GetActiveWindowDetails", _ => Task.FromResult(new ProcessChangeAccessArgs { ApplicationName = application }))));
            var home = window.GetLogicalDescendants().OfType<PauseOrResumeControl>().First();
            // Only the effectively visible image with this class is clicked, because Single would
            // fail if hidden ones were counted.
            Click(window, home.GetLogicalDescendants().OfType<Image>().Single(i => i.Classes.Contains("PauseOrResumeOptionImageStyle") && i.IsEffectivelyVisible));
            var streams = Resolve<IInMemoryDb>().ActivityStreamsForSyncAppEntity;
            // This returns only once a tick has recorded a running span for this application.
            await WaitForAsync(() => streams.RunningActivityLogAppEntity?.MatchDetails == application);
        }

        /// <summary>
        /// A span of the application recorded earlier today for the signed-in user, ending an hour ago.
        /// </summary>
        private static ActivityLogAppEntity Span(string application, TimeSpan length)
        {
            var inMemoryDb = Resolve<IInMemoryDb>();
            // The span ends an hour ago so it cannot overlap the running span. For example, a
            // 3-minute length starts 63 minutes ago.
            var end = DateTime.UtcNow.AddHours(-1);
            var span = new ActivityLogAppEntity
            {
                Id = Guid.NewGuid(), UserId = inMemoryDb.UserContextAppEntity.UserId, TimeSheetDate = DateTime.Today,
                ApplicationStartTime = end - length, ApplicationEndTime = end, MatchDetails = application
            };
            // The span goes straight into the store by id, without a tracking tick.
            inMemoryDb.ActivityStreamsForSyncAppEntity.ActivityLogDbEntities[span.Id] = span;
            return span;
        }

        private static T Resolve<T>() => ApplicationUnityConfig.UnityContainer.Resolve<T>();

        private static void Tab(Window window, string borderName) =>
            Click(window, window.GetLogicalDescendants().OfType<TrackerOptionsControl>().Single().FindControl<Border>(borderName)!);

        private static T Page<T>(Window window) where T : Control =>
            window.GetLogicalDescendants().OfType<PauseOrResumeControl>().Single(c => c.IsEffectivelyVisible)
                .GetLogicalDescendants().OfType<T>().Single();

        private static string[] Texts(Control control)
        {
            // Pending dispatcher jobs run first, so bindings have updated before the texts are
            // read.
            Threading.Dispatcher.UIThread.RunJobs();
            // Only visible TextBlocks with text are kept, in visual-tree order.
            return control.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible && t.Text != null).Select(t => t.Text).ToArray();
        }
    }
}
