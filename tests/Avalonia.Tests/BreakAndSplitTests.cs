using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using CydaRel.Tracker.Avalonia.ViewComponent.Views;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Xunit;
using static Avalonia.Tests.OptionsScreensTests;
using static Avalonia.Tests.TrackerWindowTests;
using static Avalonia.Tests.TrackingScreensTests;

namespace Avalonia.Tests
{
    /// <summary>
    /// The end of a timed break and the start of the working hours remind the user, the day's figures with the server's
    /// clock ahead, the idle alert's split, and the tab highlight across a configuration fetch: each through the window
    /// of 003's start on its own stand-in.
    /// </summary>
    public class BreakAndSplitTests
    {
        [AvaloniaFact]
        public async Task TimedResumeChosenDuringABreak_AtItsEnd_AsksToResume()
        {
            var server = await StartServerAsync(RoundTheClockSettings());
            try
            {
                var window = await OpenTrackingScreenAsync(server);
                var home = Home(window);
                await StartTrackingAsync(window);
                Click(window, PauseOrResumeImage(home));
                await PickAsync(home.GetLogicalDescendants().OfType<BreakOptionsControl>().Single().FindControl<ComboBox>("BreakReason")!, "Lunch");
                Click(window, Tile(home.GetLogicalDescendants().OfType<BreakOptionsControl>().Single(), "Take Break"));
                await WaitForAsync(() => Shows(home, "On Break"));

                // The 15-minute choice during the running break, with a short period as the test's own call.
                Resolve<IDayActivitySummaryService>().PauseAsync(new PauseCommandEventArgs(null, TimeSpan.FromSeconds(1), null), "Resume after a short period");
                await WaitForAsync(() => Shows(Single<UserNotificationControl>(window), "Would you like to continue working?") && HasButton(window, "Resume Working"));
                Click(window, NotificationButton(window, "Resume Working"));
                await WaitForAsync(() => Shows(home, "Working") && !Shows(home, "On Break"));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task WorkingHoursBegin_ByTheServersClockAheadOfThisMachines_UserNotStarted_AsksToStart()
        {
            var server = await StartServerAsync();
            server.ClockOffset = TimeSpan.FromMinutes(2);
            try
            {
                var window = await OpenTrackingScreenAsync(server);
                // The working hours the configuration holds now begin in two seconds by the server's clock.
                var start = DateTime.UtcNow.AddMinutes(2).AddSeconds(2);
                Resolve<IInMemoryDb>().TrackerConfigFromServer.WorkHours = new List<WorkingHoursModel>
                {
                    new WorkingHoursModel { DayOfWeekEnum = (int)start.DayOfWeek, WorkStartTime = start.TimeOfDay, WorkEndTime = start.AddHours(1).TimeOfDay }
                };
                await WaitForAsync(() => Shows(Single<UserNotificationControl>(window), "Would you like to start working?") && HasButton(window, "Start Working"));
                Assert.True(Resolve<IApplicationDateTimeService>().GetCurrentUtcDateTime().RunningDateTime >= start);
                Click(window, NotificationButton(window, "Start Working"));
                await WaitForAsync(() => Shows(Home(window), "Working"));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task AFewSecondsOfWork_ByTheServersClockAheadOfThisMachines_WorkedForAndTheTimeTabCountFromThePeriodsStart()
        {
            var server = await StartServerAsync();
            server.ClockOffset = TimeSpan.FromMinutes(10);
            try
            {
                var window = await OpenTrackingScreenAsync(server);
                await StartTrackingAsync(window);
                await Task.Delay(2000);

                Assert.Equal("00h 00m", Resolve<ITrackerUsageViewModel>().WorkedTime);
                var timeTab = (DayActivitySummaryViewModel)Resolve<IDayActivitySummaryViewModel>();
                timeTab.LoadSummaryDetailsForTheDay();
                var working = timeTab.DayActivitySummaryModels.Single(x => x.EndTimeUtc == null);
                Assert.InRange(working.TimeInMilliseconds, 2000, 60000);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task IdleAlert_SplitInTwo_EachPartRecordedAsAnswered()
        {
            var server = await StartServerAsync(RoundTheClockSettings());
            try
            {
                var window = await OpenTrackingScreenAsync(server);
                var alert = await GoFullyIdleAsync(window);
                var viewModel = (IdleTimeConfirmationViewModel)alert.DataContext!;
                var splitting = Single<IdleTimeSplittingControl>(window);
                var idleStart = Resolve<IDayActivitySummaryService>().GetTheMostRecentActivity().StartApplicationDateTimeEntity.RunningDateTime;
                Click(window, Tile(alert, "I was working"));

                // The link is a bare TextBlock, which has no hit area on the headless platform: its tap runs this command.
                viewModel.EnableIdleSplitScreenCommand.Execute(null);
                await WaitForAsync(() => splitting.IsEffectivelyVisible);
                Click(window, ButtonShowing(splitting, "< Back"));
                await WaitForAsync(() => !splitting.IsEffectivelyVisible && Shows(alert, "Describe your activity in detail:"));

                // The idle span opens where tracking started: it is split a second in, once it has run two.
                await Task.Delay(2000);
                viewModel.EnableIdleSplitScreenCommand.Execute(null);
                var split = idleStart.AddSeconds(1).ToLocalTime().ToString("HH:mm:ss");
                splitting.GetLogicalDescendants().OfType<TextBox>().Single(t => t.Name == "SplitTimeTextBox").Text = split;
                Click(window, ButtonShowing(splitting, "Split"));
                await WaitForAsync(() => !splitting.IsEffectivelyVisible && Shows(alert, $"You were idle from {idleStart.ToLocalTime():hh:mm tt} to {DateTime.Parse(split):hh:mm tt}."));

                var description = alert.FindControl<TextBox>("CompleteWorkingTimeDescription")!;
                description.Text = "Reading the design paper";
                Click(window, alert.FindControl<Button>("AddCompleteTimeAsWorking")!);
                await WaitForAsync(() => Shows(alert, $"You were idle from {DateTime.Parse(split):hh:mm tt} to now."));
                Click(window, Tile(alert, "I took a break"));
                await PickAsync(alert.FindControl<ComboBox>("BreakReason")!, "Lunch");
                Click(window, alert.FindControl<Button>("AddCompleteTimeAsWorking")!);

                await WaitForAsync(() => Visible<PauseOrResumeControl>(window) && Shows(Home(window), "Working"));
                var parts = Resolve<IInMemoryDb>().DayActivitySummaryModels.TakeLast(3).ToList();
                Assert.Equal(new[] { TrackerStatusEnum.Working, TrackerStatusEnum.Break, TrackerStatusEnum.Working }, parts.Select(x => x.TrackerStatus));
                Assert.Equal("Reading the design paper", parts[0].UserComments);
                Assert.Equal(split, parts[0].EndApplicationDateTimeEntity.RunningDateTime.ToLocalTime().ToString("HH:mm:ss"));
                Assert.Equal("Lunch", parts[1].BreakReason);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task ConfigurationFetch_KeepsTheShownTabHighlighted()
        {
            var server = await StartServerAsync();
            try
            {
                var window = await OpenTrackingScreenAsync(server);
                var tabs = Single<TrackerOptionsControl>(window);
                var statusCounter = Resolve<IStatusCounterProvider>();
                await WaitForAsync(() => statusCounter.TrackerLatestSyncMarker != null);
                Tab(window, "SettingsBorder");
                var viewModel = (TrackingRepresentationViewModel)tabs.DataContext!;
                Assert.True(viewModel.IsSettingsVisible);

                await Resolve<IServerService>().TrySyncToServerAsync("Sync Now", null);
                Dispatcher.UIThread.RunJobs();
                Assert.True(viewModel.IsSettingsVisible);
                Assert.Contains("SelectedOptionStyle", tabs.FindControl<Border>("SettingsBorder")!.Classes);
                Assert.DoesNotContain("SelectedOptionStyle", tabs.FindControl<Border>("HomeBorder")!.Classes);
                Assert.DoesNotContain("SelectedOptionStyle", tabs.FindControl<TextBlock>("HomeText")!.Classes);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        private static bool HasButton(Window window, string content) =>
            Single<UserNotificationControl>(window).GetLogicalDescendants().OfType<Button>().Any(b => b.IsEffectivelyVisible && b.Content as string == content);
    }
}
