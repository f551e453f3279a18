using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ApplicationCommands;
using CydaRel.Tracker.Core.ApplicationCommands.ActivityViolationCommands;
using CydaRel.Tracker.Core.ApplicationCommands.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Entities;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;
using Xunit;
using Tests.Shared;

namespace Tracker.Server.Tests
{
    [Collection("tracker server")]
    public class TrackerServerJobTests
    {
        private readonly TrackerFixture _fixture;

        public TrackerServerJobTests(TrackerFixture fixture)
        {
            _fixture = fixture;
        }

        private T Resolve<T>(string name = null) => _fixture.Container.Resolve<T>(name);

        [Fact]
        public async Task LoginFetchesTheConfigurationIntoInMemoryDb()
        {
            var reply = await _fixture.SignInAsync();

            var configuration = _fixture.InMemoryDb.TrackerConfigFromServer;
            Assert.True(reply.Success);
            Assert.False(string.IsNullOrEmpty(_fixture.InMemoryDb.UserContextAppEntity.BearerToken));
            Assert.Equal(_fixture.Server.Users[0].UserId, configuration.UserContext.UserId);
            Assert.Equal(5, configuration.WorkHours.Count);
            Assert.True(configuration.InteractiveModeSettings.AbilityToSelectBreakReasons);
            Assert.False(configuration.TrackerSettings.IsOnTrail);
        }

        [Fact]
        public async Task TheClockIsTheServers()
        {
            var clock = Resolve<IApplicationDateTimeService>();
            // A server clock a day ahead: a time the local clock cannot give.
            _fixture.Server.ClockOffset = TimeSpan.FromDays(1);
            try
            {
                Assert.True(await clock.SetTheTimeBaseLineFromTheServer());
                var serverNow = DateTime.UtcNow.AddDays(1);
                Assert.InRange(clock.GetCurrentUtcDateTime().RunningDateTime, serverNow.AddSeconds(-5), serverNow.AddSeconds(5));
            }
            finally
            {
                _fixture.Server.ClockOffset = TimeSpan.Zero;
                await clock.SetTheTimeBaseLineFromTheServer();
            }
        }

        [Fact]
        public async Task PauseWithABreakReasonAndResumeMailTheManager()
        {
            await _fixture.SignInAsync();
            var day = Resolve<IDayActivitySummaryService>();
            var clock = Resolve<IApplicationDateTimeService>();
            Resolve<IActivityController>().StartTracking(true, clock.GetCurrentUtcDateTime(), "test");

            day.PauseAsync(new PauseCommandEventArgs(clock.GetCurrentUtcDateTime(), TimeSpan.FromMinutes(15), "Lunch"), "test");
            Assert.Equal(TrackerStatusEnum.Break, day.GetTheCurrentStatus());
            Assert.NotNull(_fixture.InMemoryDb.TimeBreakDetailsAppEntity.BreakInTime);
            day.ResumeAsync(true, clock.GetCurrentUtcDateTime(), "test");

            Assert.Equal(TrackerStatusEnum.Working, day.GetTheCurrentStatus());
            await TrackerFixture.Until(() => _fixture.Server.Mails.Any(m => m.Kind == "SendResumeStatusMailToManager" && (string)m.Body["breakReason"] == "Lunch"));
            Assert.Contains(_fixture.Server.Mails, m => m.Kind == "SendPauseStatusMailToManager" && (string)m.Body["breakReason"] == "Lunch");
        }

        [Fact]
        public async Task TheIdleTimeMailReachesTheManager()
        {
            await _fixture.SignInAsync();

            await ((UserService)Resolve<IUserService>()).SendIdleTimeEmailToManager(new SendIdleTimeEmailToManagerInputModel());

            Assert.Contains(_fixture.Server.Mails, m => m.Kind == "SendIdleTimeEmailToManager" && m.To == _fixture.Server.Users[0].ManagerEmail);
        }

        [Fact]
        public async Task AWorkTimeMatrixAnswerIsPublished()
        {
            await _fixture.SignInAsync();
            var questionId = Guid.NewGuid().ToString();
            _fixture.Server.AddWorkTimeMatrixQuestion(new JsonObject
            {
                ["id"] = questionId,
                ["ruleId"] = Guid.NewGuid().ToString(),
                ["userId"] = _fixture.Server.Users[0].UserId.ToString(),
                ["timeSheetDate"] = DateTime.UtcNow.Date.ToString("O"),
                ["actionMessageToTracker"] = "Idle for more than 30 minutes",
                ["minResponseLength"] = 5
            });
            var serverService = Resolve<IServerService>();
            await _fixture.SyncUntil(() => _fixture.InMemoryDb.WorkTimeMatrixResponseModel.Any(q => q.Id.ToString() == questionId));
            var viewModel = new WorkTimeMatrixActionViewModel(_fixture.InMemoryDb, Resolve<ILocalDatabaseService>(), serverService, Resolve<ILoggingManager>(),
                Resolve<IApplicationDateTimeService>(), Fake.Of<ITrackerInteractiveViewModel>(), Resolve<IConfigManager>());

            viewModel.SetWorkTimeMatrixActionForView();
            Assert.Equal(questionId, viewModel.WorkTimeMatrixOnScreen.Id.ToString());
            viewModel.SelectedBreakReason = _fixture.InMemoryDb.WorkMatrixViolationReasons[0];
            viewModel.Comment = "Customer call ran long";
            viewModel.DisplayNextQuestion();

            await _fixture.SyncUntil(() => _fixture.Server.WorkTimeMatrixAnswers.Any(a => a.Body.AsArray().Any(x => (string)x["id"] == questionId && (string)x["violationReason"] == "Customer call ran long")));
        }

        [Fact]
        public async Task SyncNowSyncsFlushesTheTaskEventsAndBroadcastsTheTimer()
        {
            await _fixture.SignInAsync();
            ((ITaskTrackerMemory)_fixture.InMemoryDb).CurrentTaskSession = new TaskSessionAppEntity { TaskId = "T-1", ProjectId = "P-1", State = TaskSessionState.Running, StartedUtc = DateTime.UtcNow };
            var batch = Resolve<ITaskEventBatchSyncService>();
            batch.Enqueue(new TaskLogAppEntity { SessionId = Guid.NewGuid(), TaskId = "T-1", Type = TaskEventType.Start, OccurredUtc = DateTime.UtcNow });
            Resolve<IActivityController>().StartTracking(true, null, "test");
            JsonElement? relayed = null;
            await using var otherDevice = new HubConnectionBuilder()
                .WithUrl(_fixture.Server.Url + "/activity/realtimestatus", o => o.AccessTokenProvider = () => Task.FromResult(_fixture.InMemoryDb.UserContextAppEntity.BearerToken))
                .Build();
            otherDevice.On<JsonElement>("TimerSync", timerSync => relayed = timerSync);
            await otherDevice.StartAsync();
            var timeLogsBefore = _fixture.Server.TimeLogs.Count;
            var viewModel = new CydaRelSyncViewModel(_fixture.InMemoryDb, Resolve<IServerService>(), Resolve<IStatusCounterProvider>(), batch, Resolve<IEttTimerHubClient>());

            viewModel.SyncCommand.Execute(null);

            await TrackerFixture.Until(() => _fixture.Server.TimeLogs.Count > timeLogsBefore && batch.PendingCount == 0 && relayed != null);
            Assert.Equal("T-1", relayed.Value.GetProperty("taskId").GetString());
            Assert.Contains(_fixture.Server.Events, e => e.Body.AsArray().Any(x => (string)x["taskId"] == "T-1"));
        }

        [Fact]
        public async Task SignInPushesTheDeviceInfo()
        {
            await _fixture.SignInAsync();

            await TrackerFixture.Until(() => _fixture.Server.DeviceInfos.Any(d => d.Kind == "UpsertSystemInformationInServer" && (string)d.Body["deviceId"] == Environment.MachineName));
        }

        [Fact]
        public async Task SignInFetchesTheStorageCredentials()
        {
            await _fixture.SignInAsync();
            var userId = _fixture.Server.Users[0].UserId;

            await TrackerFixture.Until(() => _fixture.InMemoryDb.DigitalOceanSpacesConnection.ContainsKey(userId));
            Assert.Equal((string)_fixture.Server.StorageTokens.Last().Body["credential"]["accessKeyId"], _fixture.InMemoryDb.DigitalOceanSpacesConnection[userId].Credential.AccessKeyId);
        }

        [Fact]
        public async Task ABehaviourRuleViolationMailsTheManager()
        {
            await _fixture.SignInAsync();
            var ruleId = Guid.NewGuid();
            var end = DateTime.UtcNow;
            var running = new ActivityLogAppEntity
            {
                Id = Guid.NewGuid(), UserId = _fixture.Server.Users[0].UserId, RuleId = ruleId, ApplicationId = Guid.NewGuid(),
                ApplicationStartTime = end.AddMinutes(-20), ApplicationEndTime = end, TimeSheetDate = end.Date,
                TimeFocus = 15, ActionInstantly = true, ActionFrequency = 3, ActionTimeOut = 10,
                MatchedBehaviourRuleLookUpWord = "video", MatchDetails = "browser:video.example"
            };
            _fixture.InMemoryDb.ActivityStreamsForSyncAppEntity.RunningActivityLogAppEntity = running;
            var command = Resolve<CheckApplicationBehaviorViolationCommand>();
            command.Payload = running;

            Resolve<ICydaRelCommandManager>(CydaRelCommandManager.MainQueue).QueueCommandForExecution(command);

            await TrackerFixture.Until(() => _fixture.Server.Mails.Any(m => m.Kind == "SendActivityActionBehaviourRuleViolatedEmail" && (string)m.Body["ruleId"] == ruleId.ToString()));
        }
    }
}
