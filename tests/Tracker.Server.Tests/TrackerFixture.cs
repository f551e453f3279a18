using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Entities;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Models;
using Stubs.TrackerServer;
using Unity;
using Xunit;
using Tests.Shared;

namespace Tracker.Server.Tests
{
    /// <summary>
    /// Test helper: the tracker server stand-in on a free loopback port, and the core's server
    /// components registered as the program's start registers them, with the settings pointing at
    /// the stand-in and the data folder in a temporary directory.
    /// </summary>
    public class TrackerFixture : IAsyncLifetime
    {
        public TrackerServer Server { get; private set; }

        public IUnityContainer Container => ApplicationUnityConfig.UnityContainer;

        public IInMemoryDb InMemoryDb => Container.Resolve<IInMemoryDb>();

        public async Task InitializeAsync()
        {
            Server = await TrackerServer.StartAsync();
            Environment.SetEnvironmentVariable(ConfigManager.ApiUrlVariable, Server.Url);
            Environment.SetEnvironmentVariable(ConfigManager.DataPathVariable, Path.Combine(Path.GetTempPath(), "tracker-server-tests-" + Guid.NewGuid().ToString("N")));
            Container.RegisterInstance(Fake.Of<ILoggingManager>());
            Container.RegisterInstance(Fake.Of<IApiLogger>());
            ApplicationUnityConfig.RegisterServerComponents();
            Container.Resolve<IServerService>();
        }

        public Task DisposeAsync() => Server.StopAsync();

        /// <summary>
        /// Logs the stand-in's user in through UserService, puts the reply into the in-memory
        /// database as the login does, and waits for the first sync the sign-in starts.
        /// </summary>
        public async Task<PrivoNorJsonResult> SignInAsync()
        {
            var user = Server.Users[0];
            var userService = (UserService)Container.Resolve<IUserService>();
            var reply = await userService.GetLoggedInEntityFromServer(new LoginInputUiEntity { UserName = user.UserName, Password = user.Password });
            if (InMemoryDb.UserContextAppEntity?.UserId != user.UserId)
            {
                InMemoryDb.UserContextAppEntity = JsonConvert.DeserializeObject<UserContextAppEntity>(JsonConvert.SerializeObject(reply.Data));
            }
            await Until(() => InMemoryDb.TrackerConfigFromServer != null && Container.Resolve<IStatusCounterProvider>().TrackerLatestSyncMarker != null);
            return reply;
        }

        /// <summary>
        /// Syncs until the condition holds; a sync asked for while another runs is skipped.
        /// </summary>
        public async Task SyncUntil(Func<bool> condition)
        {
            for (var i = 0; i < 50 && !condition(); i++)
            {
                await Container.Resolve<IServerService>().TrySyncToServerAsync("test", null);
                await Task.Delay(condition() ? 0 : 100);
            }
            Assert.True(condition());
        }

        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition());
        }
    }

    [CollectionDefinition("tracker server")]
    public class TrackerServerCollection : ICollectionFixture<TrackerFixture>
    {
    }
}
