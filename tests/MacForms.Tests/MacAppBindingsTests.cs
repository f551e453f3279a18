using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Mac.Forms.ViewComponent.Views;
using CydaRel.Tracker.Mac.Forms.ViewComponent.Views.Settings;
using CydaRel.Tracker.MacOS.Common;
using Xamarin.Forms;
using Xunit;
using static MacForms.Tests.MacAppFixture;

namespace MacForms.Tests
{
    /// <summary>
    /// What 011's views bind, read from their own labels after signing in (and starting) through the views.
    /// </summary>
    [Collection("mac app")]
    public class MacAppBindingsTests
    {
        private readonly MacAppFixture _fixture;

        public MacAppBindingsTests(MacAppFixture fixture)
        {
            _fixture = fixture;
        }

        private ITrackingRepresentationViewModel Tracking => _fixture.Resolve<ITrackingRepresentationViewModel>();

        [Fact]
        public async Task TheStatusAndSyncPeriodLabelsShowTheStatusCounters()
        {
            await SignIn();
            await Until(() => _fixture.Resolve<IStatusCounterProvider>().TrackerSyncPeriod != null);
            var status = Descendants(_fixture.Find<PauseOrResumeControl>()).OfType<Label>().First(l => l.FontSize == 30);
            var syncLabels = Descendants(_fixture.Find<CydaRelSyncControl>()).OfType<Label>().ToList();

            Assert.Contains(status.Text, new[] { "Working", "Idle", "On Break", "Offline" });
            Assert.Matches(@"^Syncs every \d+ (min|sec)$", syncLabels[1].Text);
        }

        [Fact]
        public async Task TheUsageViewShowsTheDaysFiguresAndTheConfigurationHidesTheAutoStartRow()
        {
            await SignInAndStart();
            var usage = Descendants(_fixture.Find<TrackerUsageViewControl>()).OfType<Label>().Select(l => l.Text).ToList();

            Assert.Equal("Welcome, " + _fixture.Server.Users[0].FirstName, usage[0]);
            Assert.Equal(new[] { "Worked for", "00h 00m", "Idle for", "00h 00m", "Started at" }, usage.Skip(1).Take(5));
            Assert.Matches(@"^\d\d:\d\d [AP]M$", usage[6]);
            var autoStart = _fixture.Find<MoreOptionsControl>().FindByName<CheckBox>("ScreenshotsToggleButton");
            Assert.False(((View)autoStart.Parent).IsVisible);
        }

        [Fact]
        public async Task TheTimedResumeOptionsShowOnABreak()
        {
            await SignInAndStart();
            var fifteen = (Frame)WithText<Label>(_fixture.Find<PauseOrResumeControl>(), "15 minutes").Parent.Parent;
            var thirty = (Frame)WithText<Label>(_fixture.Find<PauseOrResumeControl>(), "30 minutes").Parent.Parent;
            Assert.False(fifteen.IsVisible);

            Tracking.PauseCommand.Execute(null);
            Tracking.SelectedBreakReason = Tracking.BreakReasonsCollection.First(r => r.BreakReason == "Lunch");
            Tracking.BreakReasonSelectionCommand.Execute(null);

            Assert.Equal("On Break", Tracking.CurrentStatusDisplay);
            Assert.True(fifteen.IsVisible);
            Assert.True(thirty.IsVisible);
        }

        [Fact]
        public void TheStartReadsTheLastInputWithTheMacOSHostsProvider()
        {
            Assert.IsType<InactivityInputProvider>(_fixture.Resolve<IInactivityInputProvider>());
        }

        [Fact]
        public async Task TheInternetAlertShowsItsMessageAndItsRefreshHidesItOnceTheServerAnswers()
        {
            var internet = _fixture.Resolve<IInternetViewModel>();
            var alert = _fixture.Find<InternetAlertControl>();
            Assert.Same(internet, alert.BindingContext);
            Assert.False(((View)alert.Parent).IsVisible);
            try
            {
                internet.IsInternetAvailable = false;
                Assert.True(((View)alert.Parent).IsVisible);
                Assert.True(alert.FindByName<StackLayout>("InternetControl").IsVisible);
                Assert.False(alert.FindByName<ActivityIndicator>("LoadingSpinner").IsVisible);

                Click(alert.FindByName<Button>("RefreshInternet"));
                await Until(() => !((View)alert.Parent).IsVisible);
            }
            finally
            {
                internet.IsInternetAvailable = true;
            }
        }

        private async Task SignIn()
        {
            var window = _fixture.Resolve<ITrackerInteractiveViewModel>();
            if (_fixture.InMemoryDb.UserContextAppEntity != null)
            {
                window.LogoutCommandHandler();
                await Until(() => _fixture.InMemoryDb.UserContextAppEntity == null);
            }
            var login = _fixture.Find<LoginView>();
            login.FindByName<Entry>("EmailTextBox").Text = _fixture.Server.Users[0].UserName;
            login.FindByName<Entry>("PasswordBox").Text = _fixture.Server.Users[0].Password;
            Click(WithText<Button>(login, "Login"));
            await Until(() => _fixture.InMemoryDb.TrackerConfigFromServer != null);
        }

        /// <summary>Signs in and taps the resume image: tracking runs and the day's totals are calculated.</summary>
        private async Task SignInAndStart()
        {
            await SignIn();
            if (!_fixture.InMemoryDb.TrackingInProgress)
            {
                Tap(Descendants(_fixture.Find<PauseOrResumeControl>()).OfType<Image>().First(i => ((FileImageSource)i.Source).File == "resume3d.png"));
            }
            await Until(() => _fixture.InMemoryDb.TrackingInProgress && _fixture.InMemoryDb.TimeSummaryAppEntity?.StartDateTimeEntity != null);
        }
    }
}
