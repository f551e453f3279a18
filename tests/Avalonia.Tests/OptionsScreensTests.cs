using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using CydaRel.Tracker.Avalonia.ViewComponent.Views;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Stubs.TrackerServer;
using Unity;
using Xunit;
using static Avalonia.Tests.TrackerWindowTests;

namespace Avalonia.Tests
{
    /// <summary>
    /// The screens behind the subscription check: the tabs under the tracker's status, the reminders, the sync, the
    /// store popups, the blocked-account screen, the read-only display, the site links, sign-out and exit. Each test
    /// sets the subscription active on its own stand-in, signs in through the window and drives the real controls.
    /// </summary>
    public class OptionsScreensTests
    {
        [AvaloniaFact]
        public async Task Tabs_EachShowTheirPageFilledFromTheStandIn()
        {
            // Each test starts its own server and stops it in finally, so no test sees another's
            // users, syncs or time logs.
            var server = await StartServerAsync();
            try
            {
                var window = await SignInAsync(server);

                // The home page shows the first name of the server's first user, which is the user
                // every sign-in here uses.
                Assert.Contains(Texts(Page<TrackerUsageViewControl>(window)), t => t == server.Users[0].FirstName);

                Tab(window, "SettingsBorder");
                Assert.True(Page<WorkingHoursSettingsControl>(window).IsEffectivelyVisible);
                // This line comes from the server's default working hours. A server started with
                // RoundTheClockSettings would show other hours, so this test starts one without
                // it.
                Assert.Contains("Monday: 09:00 - 17:00 (UTC)", Texts(Page<WorkingHoursSettingsControl>(window)));
                // A tab replaces the page: opening settings hides the home page rather than
                // stacking the two.
                Assert.False(Page<TrackerUsageViewControl>(window).IsEffectivelyVisible);

                Tab(window, "AppSummaryBorder");
                Assert.Contains("No app summaries available", Texts(Page<AppSummaryViewControl>(window)));

                Tab(window, "EventsBorder");
                Assert.True(Page<TimeEventsControl>(window).IsEffectivelyVisible);

                Tab(window, "MyActivityBorder");
                Assert.True(Page<MyActivityControl>(window).IsEffectivelyVisible);

                Tab(window, "HelpBorder");
                // The sign-in sync may still be running ("Syncing...").
                await WaitForAsync(() => Texts(Page<MoreOptionsControl>(window)).Any(t => t.StartsWith("Last synced at ")));
                // Checked again after the wait, so that a wait ending without the line still fails
                // here, on the page's texts.
                Assert.Contains(Texts(Page<MoreOptionsControl>(window)), t => t.StartsWith("Last synced at "));

                Tab(window, "SummaryBorder");
                Assert.True(Page<TimeSummaryControl>(window).IsEffectivelyVisible);
                Assert.False(Page<MoreOptionsControl>(window).IsEffectivelyVisible);

                Tab(window, "HomeBorder");
                Assert.True(Page<TrackerUsageViewControl>(window).IsEffectivelyVisible);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task StartWorkingReminder_NotNowDefers_StartWorkingFillsHomeAndTime()
        {
            // Reminders only show within a shift, so this server needs working hours on every day
            // and at every hour.
            var server = await StartServerAsync(RoundTheClockSettings());
            try
            {
                var window = await SignInAsync(server);
                var notification = Resolve<IUserNotificationViewModel>();
                var deferred = false;

                // The callback passed here is what "Not Now" must call; deferred records that it
                // ran.
                notification.RemindToStartWork(1, () => deferred = true);
                Click(window, NotificationButton(window, "Not Now"));

                Assert.True(deferred);
                Assert.False(notification.IsVisible);

                // This time there is no callback, and "Start Working" has to start tracking by
                // itself.
                notification.RemindToStartWork(2);
                Click(window, NotificationButton(window, "Start Working"));

                await WaitForAsync(() => Resolve<IInMemoryDb>().TrackingInProgress);
                Assert.False(notification.IsVisible);
                // Once the day has a start, the home page shows no "--:--" time.
                Assert.DoesNotContain("--:--", Texts(Page<TrackerUsageViewControl>(window)));
                Tab(window, "SummaryBorder");
                await WaitForAsync(() => Texts(Page<TimeSummaryControl>(window)).Contains("Working"));
                // Single holds because a fresh sign-in has one day summary. Its start, formatted
                // "hh:mm tt" (for example 02:05 PM), is what the summary page prints.
                var started = Resolve<IInMemoryDb>().DayActivitySummaryModels.Single().StartApplicationDateTimeEntity.RunningDateTime;
                Assert.Contains(started.ToString("hh:mm tt"), Texts(Page<TimeSummaryControl>(window)));
                // The day the time summary engine computed, over the tabs.
                await WaitForAsync(() => Texts(window).Contains(DateTime.UtcNow.ToString("ddd, dd MMM yyyy")));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task SyncNow_InTheMoreTab_SyncsWithTheStandIn()
        {
            var server = await StartServerAsync();
            try
            {
                var window = await SignInAsync(server);
                var statusCounter = Resolve<IStatusCounterProvider>();
                // The first marker comes from the sign-in sync. Taking it first means only a later
                // sync can pass the check below.
                await WaitForAsync(() => statusCounter.TrackerLatestSyncMarker != null);
                var firstSync = statusCounter.TrackerLatestSyncMarker;

                Tab(window, "HelpBorder");
                // Sync Now is a TextBlock that acts on PointerPressed, so it is pressed, not
                // clicked.
                Press(window, Page<CydaRelSyncControl>(window).GetLogicalDescendants().OfType<TextBlock>().Single(t => t.Text == "Sync Now"));

                // Both conditions must hold: the server got a timer sync for this user, and the
                // tracker's marker moved past the sign-in one.
                await WaitForAsync(() => server.TimerSyncs.Any(x => x.UserId == server.Users[0].UserId) && statusCounter.TrackerLatestSyncMarker > firstSync);
                window.Close();
            }
            finally
            {
                // The tracker's hub connection stays open: the stand-in is not left the default 30 s to wait for it.
                await server.App.StopAsync(new CancellationTokenSource(TimeSpan.FromSeconds(1)).Token);
            }
        }

        [AvaloniaFact]
        public async Task StoreLinks_OpenTheirPopups_CloseClosesThem()
        {
            var server = await StartServerAsync();
            try
            {
                var window = await SignInAsync(server);

                Press(window, WindowText(window, "Google Play"));
                Assert.True(Visible<PlayStoreLinkPopupControl>(window));
                // The close image is looked up inside this popup, so the other popup's close image
                // cannot match.
                Press(window, CloseImage(window.GetLogicalDescendants().OfType<PlayStoreLinkPopupControl>().Single()));
                Assert.False(Visible<PlayStoreLinkPopupControl>(window));

                Press(window, WindowText(window, "App Store"));
                Assert.True(Visible<AppStoreLinkPopupControl>(window));
                Press(window, CloseImage(window.GetLogicalDescendants().OfType<AppStoreLinkPopupControl>().Single()));
                Assert.False(Visible<AppStoreLinkPopupControl>(window));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task RefreshIfActivated_SignsInFromTheBlockedScreen()
        {
            var server = await StartServerAsync();
            try
            {
                // Nothing is pressed on the sign-in form. The credentials are only typed in, and
                // Refresh If Activated has to sign in with them.
                server.SetSubscriptionActive(true);
                var window = OpenTrackerWindow();
                var loginView = window.GetLogicalDescendants().OfType<LoginView>().Single();
                loginView.FindControl<TextBox>("EmailTextBox")!.Text = server.Users[0].UserName;
                loginView.FindControl<TextBox>("PasswordBox")!.Text = server.Users[0].Password;
                // Nothing in the tracker blocks an account yet: the test shows the screen as the blocking would.
                Resolve<ITrackerInteractiveViewModel>().IsBlockAutoUserCreationVisible = true;
                await WaitForAsync(() => Visible<BlockAutoUserCreationControl>(window) && !Visible<LoginView>(window));

                Click(window, window.GetLogicalDescendants().OfType<BlockAutoUserCreationControl>().Single()
                    .GetLogicalDescendants().OfType<Button>().Single(b => (string)b.Content == "Refresh If Activated"));

                await WaitForAsync(() => Visible<PauseOrResumeControl>(window));
                Assert.False(Visible<BlockAutoUserCreationControl>(window));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task ReadonlyDisplay_ShowsTheTrackerState_AndResumeStartsTheDay()
        {
            var server = await StartServerAsync();
            try
            {
                var window = await SignInAsync(server);
                // The display lives in a window of its own and follows the tracker's state,
                // including the tab opened in the main window.
                var display = new ReadonlyDisplayControl();
                var displayWindow = new Window { Content = display };
                displayWindow.Show();

                // Before any tracking starts, the display shows Offline.
                Assert.Contains("Offline", Texts(display));
                Tab(window, "SettingsBorder");
                Assert.True(display.GetLogicalDescendants().OfType<WorkingHoursSettingsControl>().Single().IsEffectivelyVisible);
                // Back on home, so that the display's pause/resume image shows again for the
                // lookup below.
                Tab(window, "HomeBorder");

                // Several images share this class; only the one that shows is clicked.
                Click(displayWindow, display.GetVisualDescendants().OfType<Image>().Single(i => i.Classes.Contains("PauseOrResumeOptionImageStyle") && i.IsEffectivelyVisible));

                await WaitForAsync(() => Texts(display).Contains("Working"));
                displayWindow.Close();
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task MyDashboardAndEditTime_OpenTheSiteInTheBrowser()
        {
            var server = await StartServerAsync();
            // The window opens links with the desktop's xdg-open: a stand-in earlier on PATH notes what it was asked to open.
            var folder = Directory.CreateTempSubdirectory("xdg-open-").FullName;
            var opened = Path.Combine(folder, "opened.txt");
            var xdgOpen = Path.Combine(folder, "xdg-open");
            // The script appends its first argument to opened.txt, one line per link opened. The
            // single quotes assume the temp path holds no quote.
            File.WriteAllText(xdgOpen, "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
            // The file is executable for its user only. SetUnixFileMode is not supported on
            // Windows, so this test needs a Unix host.
            File.SetUnixFileMode(xdgOpen, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var path = Environment.GetEnvironmentVariable("PATH");
            // PATH is process-wide: putting the folder first makes this script found before the
            // desktop's own xdg-open. The finally block puts PATH back.
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
            try
            {
                var window = await SignInAsync(server);

                Press(window, WindowText(window, "My Dashboard"));
                // The count must be exactly one before the second press, so that each link is
                // counted on its own.
                await WaitForAsync(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 1);
                Press(window, WindowText(window, "Go to edit time"));
                await WaitForAsync(() => File.ReadAllLines(opened).Length == 2);

                // Both links open the same address, the server's URL followed by "/site".
                Assert.All(File.ReadAllLines(opened), url => Assert.Equal(server.Url + "/site", url));
                window.Close();
            }
            finally
            {
                // PATH is restored before the folder is deleted, so the process never looks up
                // commands in a deleted folder.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task LogoutThenExit_FromTheMoreTab()
        {
            var server = await StartServerAsync(RoundTheClockSettings());
            try
            {
                var window = await SignInAsync(server);
                Tab(window, "HelpBorder");
                Press(window, MoreOption(window, "Logout"));

                await WaitForAsync(() => Visible<LoginView>(window));
                // Sign-out clears the signed-in user's context.
                Assert.Null(Resolve<IInMemoryDb>().UserContextAppEntity);

                // Signing in again in the same window brings back the More tab, where Exit is
                // pressed.
                await LoginAsync(window, server.Users[0].UserName, server.Users[0].Password);
                await WaitForAsync(() => Visible<PauseOrResumeControl>(window));
                Tab(window, "HelpBorder");
                Press(window, MoreOption(window, "Exit"));

                // The exit flag is set as soon as Exit is pressed; the test does not wait for it.
                Assert.True(Resolve<IInMemoryDb>().IsExitInProgress);
                // Once the tracker is exiting no reminder shows any more.
                Resolve<IUserNotificationViewModel>().RemindToStartWork(1);
                Assert.False(Resolve<IUserNotificationViewModel>().IsVisible);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        internal static T Resolve<T>() => ApplicationUnityConfig.UnityContainer.Resolve<T>();

        /// <summary>
        /// The window of 003's start, signed in as the stand-in's user once the test has set the subscription active.
        /// </summary>
        private static async Task<Window> SignInAsync(TrackerServer server)
        {
            server.SetSubscriptionActive(true);
            var window = OpenTrackerWindow();
            await LoginAsync(window, server.Users[0].UserName, server.Users[0].Password);
            // Both the tracking screen and the tab bar must show, since Tab looks up
            // TrackerOptionsControl with Single.
            await WaitForAsync(() => Visible<PauseOrResumeControl>(window) && Visible<TrackerOptionsControl>(window));
            return window;
        }

        /// <summary>
        /// The stand-in's own settings with working hours round the clock, every day: the reminders only show in a shift.
        /// </summary>
        internal static string RoundTheClockSettings()
        {
            var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "tracker-server.json")))!;
            // There is one entry for each day value from 0 to 6, each starting and ending at
            // 00:00:00 with UTC and offset 0.
            settings["configuration"]!["workHours"] = new JsonArray(Enumerable.Range(0, 7).Select(day => (JsonNode)new JsonObject
            {
                ["dayOfWeekEnum"] = day, ["workStartTime"] = "00:00:00", ["workEndTime"] = "00:00:00", ["timeZoneOffset"] = 0,
                ["timeZoneShortName"] = "UTC", ["minWorkingHours"] = 8, ["isWorkingDay"] = true
            }).ToArray());
            // The name carries the process id, so parallel test processes keep separate files.
            // Calls within one process rewrite the same file with the same content.
            var path = Path.Combine(Path.GetTempPath(), "tracker-server-round-the-clock-" + Environment.ProcessId + ".json");
            File.WriteAllText(path, settings.ToJsonString());
            return path;
        }

        /// <summary>
        /// A left press on the control, for the texts and images that act on PointerPressed: the headless platform's
        /// stand-in glyphs and bitmaps give them no area to hit, so the press is raised on the control itself.
        /// </summary>
        private static void Press(Window window, Control control)
        {
            // Running queued jobs first lays the control out, so Bounds and TranslatePoint hold
            // real values.
            Threading.Dispatcher.UIThread.RunJobs();
            // TranslatePoint gives null when the control is not under the window; .Value then
            // throws.
            var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
            control.RaiseEvent(new PointerPressedEventArgs(control, new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, true), window, point, 0,
                new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed), KeyModifiers.None));
            // Handlers queued by the press run before the caller asserts.
            Threading.Dispatcher.UIThread.RunJobs();
        }

        internal static void Tab(Window window, string borderName) =>
            Click(window, window.GetLogicalDescendants().OfType<TrackerOptionsControl>().Single().FindControl<Border>(borderName)!);

        /// <summary>
        /// The page of type T inside the tracking screen that shows.
        /// </summary>
        private static T Page<T>(Window window) where T : Control =>
            window.GetLogicalDescendants().OfType<PauseOrResumeControl>().Single(c => c.IsEffectivelyVisible)
                .GetLogicalDescendants().OfType<T>().Single();

        private static string[] Texts(Control control)
        {
            Threading.Dispatcher.UIThread.RunJobs();
            // Only visible elements count, so texts of hidden pages never match. A ContentControl
            // counts only when its content is a string.
            return control.GetVisualDescendants().Where(v => v is Visual { IsEffectivelyVisible: true })
                .SelectMany(v => v switch
                {
                    TextBlock t => new[] { t.Text },
                    ContentControl { Content: string s } => new[] { s },
                    _ => Array.Empty<string>()
                })
                .Where(t => t != null).ToArray();
        }

        internal static Button NotificationButton(Window window, string content) =>
            window.GetLogicalDescendants().OfType<UserNotificationControl>().Single().GetLogicalDescendants().OfType<Button>()
                .Single(b => b.IsEffectivelyVisible && (b.Content as string ?? (b.Content as TextBlock)?.Text) == content);

        private static TextBlock WindowText(Window window, string text) =>
            window.GetLogicalDescendants().OfType<TextBlock>().Single(t => t.Text == text && t.IsEffectivelyVisible);

        private static Image CloseImage(Control popup) =>
            popup.GetLogicalDescendants().OfType<Image>().Single(i => i.Classes.Contains("CloseImageStyle"));

        private static TextBlock MoreOption(Window window, string text) =>
            Page<MoreOptionsControl>(window).GetLogicalDescendants().OfType<TextBlock>().Single(t => t.Text == text);
    }
}
