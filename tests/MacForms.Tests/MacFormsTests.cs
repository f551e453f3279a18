using System;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Mac.Forms.ViewComponent.Views;
using CydaRel.Tracker.Mac.Forms.ViewComponent.Views.Settings;
using Xamarin.Forms;
using Xunit;
using static MacForms.Tests.MacAppFixture;

namespace MacForms.Tests
{
    [Collection("mac app")]
    public class MacFormsTests
    {
        private readonly MacAppFixture _fixture;

        public MacFormsTests(MacAppFixture fixture)
        {
            _fixture = fixture;
        }

        private ITrackerInteractiveViewModel Window => _fixture.Resolve<ITrackerInteractiveViewModel>();

        [Fact]
        public void TheStartBuildsTrackerInteractiveControlWithItsChildViews()
        {
            var page = Assert.IsType<TrackerInteractiveControl>(_fixture.MainPage);
            var views = Descendants(page).Select(e => e.GetType()).ToList();

            Assert.Same(Window, page.BindingContext);
            foreach (var view in new[]
                     {
                         typeof(LoginView), typeof(ForgotPasswordControl), typeof(HalfIdleTimeControl), typeof(IdleTimeConfirmationControl),
                         typeof(TrackerOptionsControl), typeof(TrackerUsageViewControl), typeof(MoreOptionsControl), typeof(CydaRelSyncControl),
                         typeof(WorkingHoursSettingsControl), typeof(BreakOptionsControl), typeof(MyActivityControl), typeof(TimeSummaryControl),
                         typeof(AppSummaryViewControl), typeof(TimeEventsControl), typeof(PlayStoreLinkPopupControl),
                         typeof(AppStoreLinkPopupControl), typeof(UserNotificationControl)
                     })
            {
                Assert.Contains(view, views);
            }
            Assert.Equal(3, views.Count(v => v == typeof(PauseOrResumeControl)));
            // The status bar holds the tray icon, whose menu opens the window.
            var trayIcon = Assert.Single(AppKit.NSStatusBar.SystemStatusBar.Items);
            Assert.StartsWith("Open ", Assert.Single(trayIcon.Menu.Items).Title);
        }

        [Fact]
        public async Task LoginViewSignsInToTheSubscriptionEndedState()
        {
            await SignOut();

            await SignIn(_fixture.Server.Users[0].Password);

            await Until(() => Window.IsSubscriptionEnded);
            Assert.False(Window.IsLoginViewVisible);
            Assert.False(Window.IsPauseOrResumeViewVisible);
            Assert.Equal(_fixture.Server.Users[0].UserId, _fixture.InMemoryDb.UserContextAppEntity.UserId);
        }

        [Fact]
        public async Task LoginViewShowsWhyALoginIsRefused()
        {
            await SignOut();
            var login = _fixture.Find<LoginView>();

            await SignIn("not-the-password");

            var message = login.FindByName<Label>("ExceptionMessage");
            await Until(() => message.Text == "The user name or password is not correct.");
            Assert.Null(_fixture.InMemoryDb.UserContextAppEntity);
            Assert.True(Window.IsLoginViewVisible);
        }

        [Fact]
        public async Task ForgotPasswordSendsAnOtpThenSetsTheNewPassword()
        {
            await SignOut();
            var user = _fixture.Server.Users[0];
            Tap(WithText<Label>(_fixture.Find<LoginView>(), "Forgot Password ?"));
            Assert.True(Window.IsForgotPasswordVisible);
            var control = _fixture.Find<ForgotPasswordControl>();
            var viewModel = (IForgotPasswordViewModel)control.BindingContext;
            var entries = Descendants(control).OfType<Entry>().ToList();

            entries[0].Text = user.UserName;
            Click(WithText<Button>(control, "Generate OTP"));
            await Until(() => viewModel.IsOtpViewVisible);
            var code = (string)_fixture.Server.Mails.Last(m => m.Kind == "ForgotPasswordForMobile" && m.To == user.UserName).Body["code"];
            entries[1].Text = code;
            Click(WithText<Button>(control, "Submit OTP"));
            // The reset step shows alone in the cell the three steps share.
            Assert.False(Shown(WithText<Button>(control, "Submit OTP")));
            Assert.False(Shown(WithText<Button>(control, "Generate OTP")));
            Assert.True(Shown(WithText<Button>(control, "Reset Password")));
            entries[2].Text = "new-password-1";
            entries[3].Text = "new-password-1";
            Click(WithText<Button>(control, "Reset Password"));

            await Until(() => user.Password == "new-password-1");
            await Until(() => Window.IsLoginViewVisible && !Window.IsForgotPasswordVisible);
        }

        /// <summary>Whether the element and every element above it are visible.</summary>
        private static bool Shown(Element element) =>
            element == null || (element is not VisualElement visual || visual.IsVisible) && Shown(element.Parent);

        [Fact]
        public async Task ForgotPasswordMailsTheOtpToAnAddressWithAPlusSign()
        {
            await SignOut();
            var user = _fixture.Server.Users[0];
            var userName = user.UserName;
            user.UserName = userName.Replace("@", "+team@");
            Tap(WithText<Label>(_fixture.Find<LoginView>(), "Forgot Password ?"));
            var control = _fixture.Find<ForgotPasswordControl>();
            var viewModel = (IForgotPasswordViewModel)control.BindingContext;
            try
            {
                Descendants(control).OfType<Entry>().First().Text = user.UserName;
                Click(WithText<Button>(control, "Generate OTP"));

                await Until(() => viewModel.IsOtpViewVisible);
                Assert.Contains(_fixture.Server.Mails, m => m.Kind == "ForgotPasswordForMobile" && m.To == user.UserName);
            }
            finally
            {
                user.UserName = userName;
                viewModel.UserRequestedToSigninHandler();
            }
        }

        [Fact]
        public async Task ForgotPasswordRefusesPasswordsThatDoNotMatch()
        {
            var control = _fixture.Find<ForgotPasswordControl>();
            var viewModel = (IForgotPasswordViewModel)control.BindingContext;
            var entries = Descendants(control).OfType<Entry>().ToList();
            var mailsBefore = _fixture.Server.Mails.Count;

            entries[2].Text = "one";
            entries[3].Text = "other";
            Click(WithText<Button>(control, "Reset Password"));

            Assert.Equal("New password and confirm password do not match", viewModel.EmailValidationMessage);
            Assert.Equal(mailsBefore, _fixture.Server.Mails.Count);
            viewModel.UserRequestedToSigninHandler();
        }

        [Fact]
        public void HalfIdleTimeControlCountsDownAndAClickProvesWorking()
        {
            var control = _fixture.Find<HalfIdleTimeControl>();
            var viewModel = (IHalfIdleTimeViewModel)control.BindingContext;
            var countDown = Descendants(control).OfType<Label>().Single(l => l.FontSize == 150);

            viewModel.FullIdleTimeCountDown = 42;
            Assert.Equal("42", countDown.Text);
            Tap(control);

            Assert.Equal("0", countDown.Text);
            Assert.InRange(_fixture.Resolve<IStatusCounterProvider>().UserLastActiveOn.Value, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow);
        }

        [Fact]
        public async Task MoreOptionsControlShowsAndChangesTheUsersOptionsAndSyncs()
        {
            await SignOut();
            await SignIn(_fixture.Server.Users[0].Password);
            var statusCounter = _fixture.Resolve<IStatusCounterProvider>();
            await Until(() => statusCounter.ServerTime != null && statusCounter.TrackerLatestSyncMarker != null);
            var control = _fixture.Find<MoreOptionsControl>();
            var spans = Descendants(control).OfType<Label>().Single(l => l.FormattedText?.Spans[0].Text == "Version - ").FormattedText.Spans;

            Assert.Equal(_fixture.InMemoryDb.DeviceContextAppEntity.TrackerVersion, spans[1].Text);
            Assert.False(string.IsNullOrEmpty(spans[1].Text));
            Assert.Matches(@"\d\d:\d\d:\d\d", spans[7].Text);
            control.FindByName<CheckBox>("ScreenshotsToggleButton").IsChecked = true;
            Assert.True(_fixture.InMemoryDb.UserContextAppEntity.IsAutoStartTracker);
            Descendants(control).OfType<Picker>().Single().SelectedIndex = 2;
            Assert.Equal(2, _fixture.InMemoryDb.UserContextAppEntity.BreakReminderSelectedIndex);
            var syncedBefore = statusCounter.TrackerLatestSyncMarker;
            var syncNow = Descendants(control).OfType<Label>().Single(l => l.FormattedText?.Spans[0].Text == "Sync Now").FormattedText.Spans[0];
            await Task.Delay(20);
            Tap(syncNow);
            await Until(() => statusCounter.TrackerLatestSyncMarker > syncedBefore);
        }

        [Fact]
        public async Task MoreOptionsControlLogsOutAndExits()
        {
            await SignOut();
            await SignIn(_fixture.Server.Users[0].Password);
            var control = _fixture.Find<MoreOptionsControl>();
            await Until(() => _fixture.InMemoryDb.TrackerConfigFromServer != null);

            Tap(WithText<Label>(control, "Logout"));
            await Until(() => _fixture.InMemoryDb.UserContextAppEntity == null);
            Assert.True(Window.IsLoginViewVisible);
            try
            {
                Tap(WithText<Label>(control, "Exit"));
                Assert.True(_fixture.InMemoryDb.IsExitInProgress);
                Assert.False(_fixture.InMemoryDb.TrackingInProgress);
            }
            finally
            {
                _fixture.InMemoryDb.IsExitInProgress = false;
            }
        }

        /// <summary>Logs the stand-in's first user in through the sign-in form, with the given password.</summary>
        private async Task SignIn(string password)
        {
            var login = _fixture.Find<LoginView>();
            login.FindByName<Entry>("EmailTextBox").Text = _fixture.Server.Users[0].UserName;
            login.FindByName<Entry>("PasswordBox").Text = password;
            Click(WithText<Button>(login, "Login"));
            await Until(() => !((ILoginViewModel)login.BindingContext).IsBusy);
        }

        private async Task SignOut()
        {
            if (_fixture.InMemoryDb.UserContextAppEntity != null)
            {
                Window.LogoutCommandHandler();
            }
            await Until(() => Window.IsLoginViewVisible);
        }
    }
}
