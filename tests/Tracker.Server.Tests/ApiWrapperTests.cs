using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.ServerComponent.Entities;
using CydaRel.Tracker.Core.ViewComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Stubs.TrackerServer;
using Xunit;
using Tests.Shared;

namespace Tracker.Server.Tests
{
    public class ApiWrapperTests
    {
        [Fact]
        public async Task WhenTheServerDoesNotAnswerTheClockStaysUnset()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var apiWrapper = NewApiWrapper("http://127.0.0.1:" + closedPort, new InMemoryDb(), Fake.Of<IApiLogger>());
            var clock = new ApplicationDateTimeService(apiWrapper, Fake.Of<ILoggingManager>(), Fake.Of<INetworkCheckingService>());

            Assert.False(await clock.SetTheTimeBaseLineFromTheServer());
            Assert.False(clock.IsServerTimeSet);
            // Without the server's time the clock still runs.
            var first = clock.GetCurrentUtcDateTime().RunningDateTime;
            await Task.Delay(20);
            Assert.True(clock.GetCurrentUtcDateTime().RunningDateTime > first);
            Assert.Equal(ApiWrapper.NetworkNotAvailable, await apiWrapper.GetUtcTime());
        }

        [Fact]
        public async Task AfterA429TheRateLimiterHoldsTheEndpointWithoutCallingIt()
        {
            var server = await TrackerServer.StartAsync();
            try
            {
                server.RequestsPerMinute = 1;
                var apiLog = new RecordingApiLogger();
                var inMemoryDb = new InMemoryDb();
                var apiWrapper = NewApiWrapper(server.Url, inMemoryDb, apiLog);
                var login = JsonConvert.DeserializeObject<PrivoNorJsonResult>(await apiWrapper.PostEntityToApi(ApiUrls.AuthoriseUserFromAgentAndAutoAssignDesktop,
                    new LoginInputUiEntity { UserName = server.Users[0].UserName, Password = server.Users[0].Password }));
                inMemoryDb.UserContextAppEntity = new UserContextAppEntity { BearerToken = (string)((JObject)login.Data)["bearerToken"] };

                for (var i = 0; i < 3; i++)
                {
                    await apiWrapper.PostEntityToActivityTrackerApi(ApiUrls.PublishTrackedActivitiesApi, new[] { i });
                }

                Assert.Single(server.TimeLogs);
                Assert.Contains(apiLog.Lines, line => line.Contains("NOT SENT"));
            }
            finally
            {
                await server.StopAsync();
            }
        }

        private static ApiWrapper NewApiWrapper(string url, InMemoryDb inMemoryDb, IApiLogger apiLogger)
        {
            var configManager = Fake.Of<IConfigManager>((nameof(IConfigManager.CydaRelApiUrl), _ => url));
            return new ApiWrapper(configManager, inMemoryDb, Fake.Of<ILoggingManager>(), apiLogger, new ApiRateLimiter(Fake.Of<ILoggingManager>(), apiLogger), Fake.Of<IInternetViewModel>());
        }

        private sealed class RecordingApiLogger : IApiLogger
        {
            public readonly List<string> Lines = new List<string>();
            public bool IsEnabled { get; set; } = true;
            public void Log(string message) => Lines.Add(message);
            public void DeleteOldLogFiles() { }
        }
    }
}
