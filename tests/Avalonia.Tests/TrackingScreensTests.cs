using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using CydaRel.Tracker.Avalonia.ViewComponent.Views;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Stubs.TrackerServer;
using Unity;
using Xunit;
using static Avalonia.Tests.TrackerWindowTests;

namespace Avalonia.Tests
{
    /// <summary>
    /// The screens behind the subscription check, each reached by signing in once the test has set the subscription
    /// active on its stand-in: pausing for a break and resuming, the idle alerts, the work-time-matrix form.
    /// </summary>
    public class TrackingScreensTests
    {
        [AvaloniaFact]
        public async Task PauseForAReasonWithQuestions_ThenResume_MailsTheManager()
        {
            var server = await StartServerWithMoreBreakReasonsAsync();
            try
            {
                var window = await OpenTrackingScreenAsync(server);
                var home = Home(window);
                Assert.True(Shows(home, "Offline"));
                await StartTrackingAsync(window);
                Assert.True(Shows(home.GetLogicalDescendants().OfType<TrackerUsageViewControl>().Single(), "00h 00m"));

                Click(window, PauseOrResumeImage(home));
                var options = home.GetLogicalDescendants().OfType<BreakOptionsControl>().Single();
                await WaitForAsync(() => options.IsEffectivelyVisible);
                options.FindControl<TextBox>("SearchTextBox")!.Text = "Train";
                await PickAsync(options.FindControl<ComboBox>("BreakReason")!, "Training");
                await WaitForAsync(() => Shows(options, "Q1. Which course?"));
                options.GetLogicalDescendants().OfType<TextBox>().Single(t => t.IsEffectivelyVisible && t.Name == null).Text = "Fire safety";
                Click(window, ButtonShowing(options, "Next"));
                await WaitForAsync(() => Shows(options, "Q2. Was it planned?"));
                options.GetLogicalDescendants().OfType<ComboBox>().Single(c => c.IsEffectivelyVisible && c.Name == null).SelectedIndex = 1;
                Click(window, ButtonShowing(options, "Previous"));
                await WaitForAsync(() => Shows(options, "Q1. Which course?"));
                Click(window, Tile(options, "Take Break"));

                await WaitForAsync(() => Shows(home, "On Break"));
                var fifteenMinutes = home.GetLogicalDescendants().OfType<Border>().Single(b => b.Tag as string == "15");
                Click(window, fifteenMinutes);
                Assert.Contains(fifteenMinutes.GetLogicalDescendants().OfType<TextBlock>(), t => t.IsEffectivelyVisible && t.Text?.Contains(':') == true);
                Click(window, Tile(home, "Long break"));
                await WaitForAsync(() => options.IsEffectivelyVisible);
                Click(window, options.GetLogicalDescendants().OfType<Button>().Single(b => b.Classes.Contains("BackArrowButtonStyle")));
                await WaitForAsync(() => !options.IsEffectivelyVisible);
                Click(window, PauseOrResumeImage(home));
                await WaitForAsync(() => server.Mails.Any(m => m.Kind == "SendResumeStatusMailToManager"));
                Assert.True(Shows(home, "Working"));
                Assert.Contains(server.Mails, m => m.Kind == "SendPauseStatusMailToManager" && (string)m.Body!["breakReason"] == "Training");
                Assert.Contains(server.Mails, m => m.Kind == "SendResumeStatusMailToManager" && (string)m.Body!["breakReason"] == "Training");
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task TakeBreak_WithoutAReasonOrWithAnUndescribedOther_IsRefused()
        {
            var server = await StartServerWithMoreBreakReasonsAsync();
            try
            {
                var window = await OpenTrackingScreenAsync(server);
                var home = Home(window);
                await StartTrackingAsync(window);
                Click(window, PauseOrResumeImage(home));
                var options = home.GetLogicalDescendants().OfType<BreakOptionsControl>().Single();
                await WaitForAsync(() => options.IsEffectivelyVisible);
                var viewModel = (TrackingRepresentationViewModel)options.DataContext!;

                viewModel.SelectedBreakReason = null;
                Assert.False(Tile(options, "Take Break").IsEffectivelyEnabled);
                viewModel.BreakReasonSelectionCommand.Execute(null);
                Assert.True(Shows(options, "Please select a reason."));

                options.FindControl<TextBox>("SearchTextBox")!.Text = "Oth";
                await PickAsync(options.FindControl<ComboBox>("BreakReason")!, "Others");
                Click(window, Tile(options, "Take Break"));
                Assert.True(Shows(options, "Please give the description."));
                Assert.True(Shows(home, "Working"));

                var description = options.FindControl<TextBox>("ReasonTextBox")!;
                Click(window, description);
                description.Text = "Dentist";
                Click(window, Tile(options, "Take Break"));
                await WaitForAsync(() => server.Mails.Any(m => m.Kind == "SendPauseStatusMailToManager"));
                Assert.Equal("Dentist", (string)server.Mails.Single(m => m.Kind == "SendPauseStatusMailToManager").Body!["breakReason"]);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task HalfIdle_AClickOnTheCountdownProvesWorking()
        {
            var server = await StartServerWithMoreBreakReasonsAsync();
            try
            {
                var window = await OpenTrackingScreenAsync(server);
                await StartTrackingAsync(window);

                IdleFor(TimeSpan.FromMinutes(3));
                var halfIdle = Single<HalfIdleTimeControl>(window);
                await WaitForAsync(() => halfIdle.IsEffectivelyVisible && !Visible<PauseOrResumeControl>(window));
                Assert.Contains(halfIdle.GetLogicalDescendants().OfType<TextBlock>(), t => int.TryParse(t.Text, out var seconds) && seconds is > 100 and <= 120);

                Click(window, halfIdle);
                await WaitForAsync(() => Visible<PauseOrResumeControl>(window));
                Assert.False(halfIdle.IsEffectivelyVisible);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task IdleAlert_TookABreakWithAReasonAndAnswers_ResumesAndMailsTheManager()
        {
            var server = await StartServerWithMoreBreakReasonsAsync();
            try
            {
                var window = await OpenTrackingScreenAsync(server);
                var alert = await GoFullyIdleAsync(window);

                Click(window, Tile(alert, "I took a break"));
                await PickAsync(alert.FindControl<ComboBox>("BreakReason")!, "Meeting");
                await WaitForAsync(() => Shows(alert, "Q1. Who was the meeting with?"));
                var submit = alert.FindControl<Button>("AddCompleteTimeAsWorking1")!;
                Assert.False(submit.IsEffectivelyEnabled);
                alert.GetLogicalDescendants().OfType<TextBox>().Single(t => t.IsEffectivelyVisible && t.Name == null).Text = "The support team";
                Assert.True(submit.IsEffectivelyEnabled);
                Click(window, submit);

                await WaitForAsync(() => Visible<PauseOrResumeControl>(window));
                Assert.True(Shows(Home(window), "Working"));
                await WaitForAsync(() => server.Mails.Any(m => m.Kind == "SendResumeStatusMailToManager"));
                Assert.Equal("Meeting", (string)server.Mails.Single(m => m.Kind == "SendResumeStatusMailToManager").Body!["breakReason"]);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task IdleAlert_WorkingWithoutADescription_IsRefused()
        {
            var server = await StartServerWithMoreBreakReasonsAsync();
            try
            {
                var window = await OpenTrackingScreenAsync(server);
                var alert = await GoFullyIdleAsync(window);

                Click(window, Tile(alert, "I was working"));
                var submit = alert.FindControl<Button>("AddCompleteTimeAsWorking")!;
                Click(window, submit);
                Assert.True(Shows(alert, "Please describe your activity."));

                var description = alert.FindControl<TextBox>("CompleteWorkingTimeDescription")!;
                Click(window, description);
                description.Text = "Reading the design paper";
                Click(window, submit);
                await WaitForAsync(() => Visible<PauseOrResumeControl>(window));
                Assert.True(Shows(Home(window), "Working"));
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task IdleAlert_SplitIdleSessions_OpensTheSplitting()
        {
            var server = await StartServerWithMoreBreakReasonsAsync();
            try
            {
                var window = await OpenTrackingScreenAsync(server);
                var alert = await GoFullyIdleAsync(window);
                Click(window, Tile(alert, "I was working"));

                // The link is a bare TextBlock, which has no hit area on the headless platform: its tap runs this command.
                Assert.True(alert.GetLogicalDescendants().OfType<TextBlock>().Single(t => t.Text == "Split Idle Sessions >").IsEffectivelyVisible);
                ((IdleTimeConfirmationViewModel)alert.DataContext!).EnableIdleSplitScreenCommand.Execute(null);

                Assert.True(Single<IdleTimeSplittingControl>(window).IsEffectivelyVisible);
                Assert.False(Tile(alert, "I was working").IsEffectivelyVisible);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [AvaloniaFact]
        public async Task WorkTimeMatrixViolation_AnsweredWithAReasonAndComment_ReachesTheServer()
        {
            var server = await StartServerWithMoreBreakReasonsAsync();
            try
            {
                var questionId = Guid.NewGuid().ToString();
                server.AddWorkTimeMatrixQuestion(new JsonObject
                {
                    ["id"] = questionId,
                    ["ruleId"] = Guid.NewGuid().ToString(),
                    ["userId"] = server.Users[0].UserId.ToString(),
                    ["timeSheetDate"] = DateTime.UtcNow.Date.ToString("O"),
                    ["actionMessageToTracker"] = "You started after 10:00",
                    ["minResponseLength"] = 5
                });
                server.SetSubscriptionActive(true);
                var window = OpenTrackerWindow();
                await LoginAsync(window, server.Users[0].UserName, server.Users[0].Password);

                var form = Single<WorkTimeMatrixControl>(window);
                await WaitForAsync(() => Shows(form, "You started after 10:00") && !Visible<PauseOrResumeControl>(window));
                var reasons = form.FindControl<ComboBox>("BreakReason")!;
                reasons.SelectedItem = reasons.Items.Cast<WorkMatrixViolationReasons>().Single(r => r.Reason == "Customer call");
                form.FindControl<TextBox>("CommentTextBox")!.Text = "Call with a customer in Tokyo";
                Click(window, ButtonShowing(form, "Submit"));

                await WaitForAsync(() => Visible<PauseOrResumeControl>(window));
                // The answer goes with the next sync, as the five-minute timer runs it (once the sign-in sync is done).
                await WaitForAsync(() => !ApplicationUnityConfig.UnityContainer.Resolve<IInMemoryDb>().IsSyncToServerInProgress);
                await ApplicationUnityConfig.UnityContainer.Resolve<IServerService>().TrySyncToServerAsync("Timer", null);
                await WaitForAsync(() => server.WorkTimeMatrixAnswers.Any());
                var answer = server.WorkTimeMatrixAnswers.Single().Body!.AsArray().Single()!;
                Assert.Equal(questionId, (string)answer["id"]!);
                Assert.Equal("Call with a customer in Tokyo", (string)answer["violationReason"]!);
                window.Close();
            }
            finally
            {
                await server.StopAsync();
            }
        }

        /// <summary>
        /// The stand-in with two more break reasons: "Others" (the user describes it) and one with two questions.
        /// </summary>
        private static async Task<TrackerServer> StartServerWithMoreBreakReasonsAsync()
        {
            var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "tracker-server.json")))!;
            var reasons = settings["configuration"]!["breakReasons"]!.AsArray();
            reasons.Add(new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["breakReason"] = "Others" });
            reasons.Add(new JsonObject
            {
                ["id"] = Guid.NewGuid().ToString(),
                ["breakReason"] = "Training",
                ["questionJson"] = "[{\"question\":\"Which course?\",\"isDescriptive\":true},{\"question\":\"Was it planned?\",\"options\":[{\"name\":\"Yes\"},{\"name\":\"No\"}]}]"
            });
            var path = Path.Combine(Path.GetTempPath(), "cydarel-tracker-server-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, settings.ToJsonString());
            try
            {
                return await StartServerAsync(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Signs in with the subscription active on the stand-in: the tracker's home shows.
        /// </summary>
        internal static async Task<Window> OpenTrackingScreenAsync(TrackerServer server)
        {
            server.SetSubscriptionActive(true);
            var window = OpenTrackerWindow();
            await LoginAsync(window, server.Users[0].UserName, server.Users[0].Password);
            await WaitForAsync(() => Visible<PauseOrResumeControl>(window));
            return window;
        }

        internal static async Task StartTrackingAsync(Window window)
        {
            var home = Home(window);
            Click(window, PauseOrResumeImage(home));
            await WaitForAsync(() => Shows(home, "Working"));
        }

        /// <summary>
        /// Tracks with no keyboard or mouse input for longer than the configured idle time (5 minutes): the idle-time
        /// alert opens.
        /// </summary>
        internal static async Task<IdleTimeConfirmationControl> GoFullyIdleAsync(Window window)
        {
            await StartTrackingAsync(window);
            IdleFor(TimeSpan.FromMinutes(6));
            var alert = Single<IdleTimeConfirmationControl>(window);
            await WaitForAsync(() => alert.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.IsEffectivelyVisible && t.Text?.StartsWith("You have been idle since ") == true));
            Assert.True(Shows(alert, "Idle Time Alert"));
            return alert;
        }

        /// <summary>
        /// The system's last input, as the tracker's idle source reports it, lies this long ago.
        /// </summary>
        private static void IdleFor(TimeSpan idle)
        {
            ApplicationUnityConfig.UnityContainer.RegisterInstance<IInactivityInputProvider>(new LastInput(idle));
        }

        /// <summary>
        /// Picks the break reason from the search's results, as a click in the drop-down does.
        /// </summary>
        internal static async Task PickAsync(ComboBox reasons, string reason)
        {
            await WaitForAsync(() => reasons.Items.OfType<BreakReasonsModel>().Any(r => r.BreakReason == reason));
            reasons.SelectedItem = reasons.Items.OfType<BreakReasonsModel>().First(r => r.BreakReason == reason);
        }

        internal static T Single<T>(Window window) where T : Control => window.GetLogicalDescendants().OfType<T>().Single();

        /// <summary>
        /// The tracker's home (the window holds a second one for the read-only display).
        /// </summary>
        internal static PauseOrResumeControl Home(Window window) => window.GetLogicalDescendants().OfType<PauseOrResumeControl>().First();

        internal static bool Shows(Control control, string text) =>
            control.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.IsEffectivelyVisible && t.Text == text);

        internal static Image PauseOrResumeImage(PauseOrResumeControl home) =>
            home.GetLogicalDescendants().OfType<Image>().Single(i => i.Classes.Contains("PauseOrResumeOptionImageStyle") && i.IsEffectivelyVisible);

        internal static Button ButtonShowing(Control control, string content) =>
            control.GetLogicalDescendants().OfType<Button>().Single(b => b.IsEffectivelyVisible && b.Content as string == content);

        /// <summary>
        /// The innermost border holding the text: the views' clickable tiles.
        /// </summary>
        internal static Border Tile(Control control, string text) =>
            control.GetLogicalDescendants().OfType<Border>().Last(b => b.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text == text));

        private sealed class LastInput : IInactivityInputProvider
        {
            private readonly TimeSpan _ago;

            public LastInput(TimeSpan ago)
            {
                _ago = ago;
            }

            public uint? GetLastInputTick() => unchecked((uint)Environment.TickCount - (uint)_ago.TotalMilliseconds);
        }
    }
}
