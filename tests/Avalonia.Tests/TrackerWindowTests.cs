using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using CydaRel.Tracker.Avalonia.ViewComponent.Views;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.MacOS;
using Stubs.TrackerServer;
using Unity;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Avalonia.Tests.TestApp))]
// One application and dispatcher for the run: the tracker's timers of earlier tests post to the dispatcher from their
// threads, and a dispatcher recreated per test could be taken over by such a post while it is being set up.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
// The tracker's container and its settings (environment variables) are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Avalonia.Tests
{
    /// <summary>
    /// The tracker's App (003) on Avalonia's headless platform, its data in a temporary folder emptied at each run.
    /// </summary>
    public class TestApp
    {
        internal static readonly string DataPath = Path.Combine(Path.GetTempPath(), "cydarel-avalonia-tests");

        public static AppBuilder BuildAvaloniaApp()
        {
            if (Directory.Exists(DataPath))
            {
                Directory.Delete(DataPath, true);
            }
            Environment.SetEnvironmentVariable(ConfigManager.DataPathVariable, DataPath);
            // No X display: the tracker's idle source (the X server's idle time) reports "unknown" instead of the idle
            // time of whatever display the test runner has; idle tests register their own IInactivityInputProvider.
            Environment.SetEnvironmentVariable("DISPLAY", null);
            return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
        }
    }

    /// <summary>
    /// The tracker window as 003's start builds it, driven through its controls against the server stand-in.
    /// </summary>
    public class TrackerWindowTests
    {
        private const string UserName = "demo@cydarel.local";
        private const string Password = "demo-password";

        [AvaloniaFact]
        public async Task Login_WithHeldUser_ShowsSubscriptionEndedScreen()
        {
            var server = await StartServerAsync();
            try
            {
                var window = OpenTrackerWindow();

                await LoginAsync(window, UserName, Password);

                await WaitForAsync(() => Visible<SubscriptionEnded>(window));
                Assert.False(Visible<LoginView>(window));
                Assert.DoesNotContain(window.GetLogicalDescendants().OfType<PauseOrResumeControl>(), c => c.IsEffectivelyVisible);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task Login_WithEmptyPassword_IsRefused()
        {
            var server = await StartServerAsync();
            try
            {
                var window = OpenTrackerWindow();

                await LoginAsync(window, UserName, "");

                Assert.Equal("Please enter the email address and the password.", ValidationMessage(window));
                Assert.True(Visible<LoginView>(window));
                // Before anyone signs in, the exit-only menu is reachable.
                Assert.Contains(window.GetLogicalDescendants().OfType<Grid>(), g => g.Classes.Contains("ExitOptionGridStyle") && g.IsEffectivelyVisible);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task Login_WithWrongPassword_ShowsTheServersRefusal()
        {
            var server = await StartServerAsync();
            try
            {
                var window = OpenTrackerWindow();

                await LoginAsync(window, UserName, "not-the-password");

                await WaitForAsync(() => ValidationMessage(window) != null);
                Assert.Equal("The user name or password is not correct.", ValidationMessage(window));
                Assert.True(Visible<LoginView>(window));
                Assert.False(Visible<SubscriptionEnded>(window));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task Refresh_AfterTheSubscriptionIsRenewed_ShowsTheTrackingScreen()
        {
            var server = await StartServerAsync();
            try
            {
                var window = OpenTrackerWindow();
                await LoginAsync(window, UserName, Password);
                await WaitForAsync(() => Visible<SubscriptionEnded>(window));
                // The sign-in's sync has ended (a Refresh during it is covered by it and not sent again).
                var statusCounterProvider = ApplicationUnityConfig.UnityContainer.Resolve<IStatusCounterProvider>();
                await WaitForAsync(() => statusCounterProvider.TrackerLatestSyncMarker != null);

                server.SetSubscriptionActive(true);
                Click(window, window.GetLogicalDescendants().OfType<SubscriptionEnded>().Single()
                    .GetLogicalDescendants().OfType<Button>().Single(b => (string)b.Content == "Refresh"));

                await WaitForAsync(() => window.GetLogicalDescendants().OfType<PauseOrResumeControl>().Any(c => c.IsEffectivelyVisible));
                Assert.False(Visible<SubscriptionEnded>(window));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        /// <summary>
        /// Starts a stand-in on a free loopback port; the tracker reads its address from the CYDAREL_API_URL setting.
        /// </summary>
        internal static async Task<TrackerServer> StartServerAsync(string settingsPath = null)
        {
            var server = await TrackerServer.StartAsync(settingsPath);
            Environment.SetEnvironmentVariable(ConfigManager.ApiUrlVariable, server.Url);
            return server;
        }

        /// <summary>
        /// The window 003's start shows, built anew with fresh instances of every registered class.
        /// </summary>
        internal static Window OpenTrackerWindow()
        {
            // A data folder of its own: no remembered user, local database rows or logs of an earlier test.
            Environment.SetEnvironmentVariable(ConfigManager.DataPathVariable, Path.Combine(TestApp.DataPath, Guid.NewGuid().ToString("N")));
            var window = App.StartTracker();
            window.Show();
            Dispatcher.UIThread.RunJobs();
            return window;
        }

        internal static async Task LoginAsync(Window window, string userName, string password)
        {
            var loginView = window.GetLogicalDescendants().OfType<LoginView>().Single();
            await WaitForAsync(() => loginView.IsEffectivelyVisible);
            loginView.FindControl<TextBox>("EmailTextBox")!.Text = userName;
            loginView.FindControl<TextBox>("PasswordBox")!.Text = password;
            Click(window, loginView.FindControl<Button>("LoginButton")!);
        }

        private static string ValidationMessage(Window window) =>
            window.GetLogicalDescendants().OfType<LoginView>().Single().FindControl<TextBlock>("ExceptionMessage")!.Text;

        internal static bool Visible<T>(Window window) where T : Control =>
            window.GetLogicalDescendants().OfType<T>().Any(c => c.IsEffectivelyVisible);

        /// <summary>
        /// A left click at the middle of the control, as a user gives it.
        /// </summary>
        internal static void Click(Window window, Control control)
        {
            Dispatcher.UIThread.RunJobs();
            var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
            window.MouseDown(point, MouseButton.Left);
            window.MouseUp(point, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
        }

        internal static async Task WaitForAsync(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "The tracker window did not reach the expected state in time.");
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(25);
            }
        }
    }
}
