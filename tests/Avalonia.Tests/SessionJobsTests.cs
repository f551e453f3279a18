using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using CydaRel.Tracker.Avalonia.ViewComponent.Views;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.MacOS;
using Stubs.TrackerServer;
using Tests.Shared;
using Unity;
using Xunit;
using static Avalonia.Tests.TrackerWindowTests;

namespace Avalonia.Tests
{
    /// <summary>
    /// The jobs around the signed-in session: exit, sign-out, the internet alert, the permission report and the
    /// remembered sign-in.
    /// </summary>
    public class SessionJobsTests
    {
        [AvaloniaFact]
        public async Task Exit_AsksTheHostToShutDownOnceTheClosedStretchIsSent()
        {
            var server = await StartServerAsync();
            try
            {
                var window = await TrackAsync(server);
                bool? sentBeforeShutdown = null;
                ApplicationUnityConfig.UnityContainer.RegisterInstance(Fake.Of<IOsSpecificOperationService>(
                    ("Shutdown", _ => sentBeforeShutdown = server.TimeLogs.Count > 0 && AllEnded(server.TimeLogs[^1]))));

                Resolve<ITrackerInteractiveViewModel>().ExitCommand.Execute(null);

                await WaitForAsync(() => sentBeforeShutdown != null);
                Assert.True(sentBeforeShutdown);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task Logout_EndsTheStretch_AndASignInWithTheSubscriptionEndedSendsNoMoreTime()
        {
            var server = await StartServerAsync();
            try
            {
                var window = await TrackAsync(server);

                Resolve<ITrackerInteractiveViewModel>().LogoutCommandHandler();
                await WaitForAsync(() => Visible<LoginView>(window));
                Assert.False(Resolve<IInMemoryDb>().TrackingInProgress);
                var sentAtLogout = server.TimeLogs.Count;
                Assert.True(sentAtLogout > 0 && AllEnded(server.TimeLogs[^1]));

                server.SetSubscriptionActive(false);
                await LoginAsync(window, server.Users[0].UserName, server.Users[0].Password);
                await WaitForAsync(() => Visible<SubscriptionEnded>(window) && server.TimeLogs.Count > sentAtLogout);
                Assert.All(server.TimeLogs.Skip(sentAtLogout), log => Assert.True(AllEnded(log)));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task InternetAlert_ShowsWhileTheServerCannotBeReached_AndItsRefreshAsksAgain()
        {
            var server = await StartServerAsync();
            await server.StopAsync();
            var window = OpenTrackerWindow();
            await LoginAsync(window, "demo@cydarel.local", "demo-password");
            await WaitForAsync(() => Visible<InternetAlertControl>(window));

            server = await StartServerAsync();
            try
            {
                Refresh(window);
                await WaitForAsync(() => !Visible<InternetAlertControl>(window));
                await server.StopAsync();
                Refresh(window);
                await WaitForAsync(() => Visible<InternetAlertControl>(window));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task PermissionCheck_WithAUserSignedIn_ReportsThisDevice()
        {
            var server = await StartServerAsync();
            try
            {
                var window = OpenTrackerWindow();
                await LoginAsync(window, server.Users[0].UserName, server.Users[0].Password);
                await WaitForAsync(() => Visible<SubscriptionEnded>(window));

                await Resolve<IOsPermissionsService>().RefreshAsync("Startup");

                Assert.Contains(server.SiteReports, r => r.Kind == "UpsertDeviceOsPermissions" && (string)r.Body["ComputerId"] == Environment.MachineName);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task Start_SignsInTheUserOfTheLastRun_WhileTheServerTakesTheToken()
        {
            var server = await StartServerAsync();
            try
            {
                server.Users[0].FirstName = "Zoë";
                var window = OpenTrackerWindow();
                await LoginAsync(window, server.Users[0].UserName, server.Users[0].Password);
                await WaitForAsync(() => Visible<SubscriptionEnded>(window));
                window.Close();

                window = StartAgain();
                await WaitForAsync(() => Visible<SubscriptionEnded>(window));
                Assert.False(Visible<LoginView>(window));
                Assert.Equal("Welcome, Zoë", Resolve<IInMemoryDb>().UserContextAppEntity.WelcomeUser);
                window.Close();

                // A stand-in started anew knows no token: the sign-in shows.
                await server.StopAsync();
                server = await StartServerAsync();
                window = StartAgain();
                await WaitForAsync(() => Visible<LoginView>(window));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        private static T Resolve<T>() => ApplicationUnityConfig.UnityContainer.Resolve<T>();

        /// <summary>
        /// Signs in with the subscription active and starts tracking: a Working stretch is open.
        /// </summary>
        private static async Task<Window> TrackAsync(TrackerServer server)
        {
            server.SetSubscriptionActive(true);
            var window = OpenTrackerWindow();
            await LoginAsync(window, server.Users[0].UserName, server.Users[0].Password);
            var statusCounterProvider = Resolve<IStatusCounterProvider>();
            await WaitForAsync(() => Visible<PauseOrResumeControl>(window) && statusCounterProvider.TrackerLatestSyncMarker != null);
            Resolve<IActivityController>().StartTracking(true, null, "test");
            Assert.Equal(TrackerStatusEnum.Working, Resolve<IDayActivitySummaryService>().GetTheCurrentStatus());
            return window;
        }

        /// <summary>
        /// Every stretch of a received time log has its end.
        /// </summary>
        private static bool AllEnded(Received timeLog) =>
            timeLog.Body.AsArray().All(stretch => stretch!["EndApplicationDateTimeEntity"] != null);

        /// <summary>
        /// The alert's Refresh button, clicked (it lies below the headless window's area, so the click is raised on it).
        /// </summary>
        private static void Refresh(Window window) =>
            window.GetLogicalDescendants().OfType<InternetAlertControl>().Single().FindControl<Button>("RefreshInternet")!
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        /// <summary>
        /// 003's start once more, keeping what the last run saved.
        /// </summary>
        private static Window StartAgain()
        {
            var window = App.StartTracker();
            window.Show();
            return window;
        }
    }
}
