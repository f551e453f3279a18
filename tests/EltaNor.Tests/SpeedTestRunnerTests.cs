using System;
using System.Linq;
using System.Threading.Tasks;
using EltaNor;
using EltaNor.Utility;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SpeedTest;
using Xunit;

namespace EltaNor.Tests
{
    /// <summary>
    /// The stand-in (API host and nearby test server) with one more test server listed first: a far one, whose
    /// ping answers late.
    /// </summary>
    public sealed class Servers : IAsyncLifetime
    {
        public SpeedTestStandIn StandIn { get; private set; }

        /// <summary>
        /// The extra "far" server. It answers ping only after a delay.
        /// </summary>
        WebApplication _far;

        public Task InitializeAsync()
        {
            StandIn = SpeedTestStandIn.Start();
            var builder = WebApplication.CreateBuilder();
            // Port 0 lets the system choose a free port. The chosen address is read back from
            // Urls.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            builder.Logging.ClearProviders();
            _far = builder.Build();
            // The 200 ms delay makes this server's latency higher than the nearby server's.
            _far.MapGet("/apiv1/Ping", async () => { await Task.Delay(200); return "PONG"; });
            _far.Start();
            var far = new Uri(_far.Urls.First());
            // Listed first, so choosing the best server by list order alone would pick it.
            StandIn.Servers.Insert(0, new ServerEntry { ServerID = "far", ServerName = "far", ServerHostName = far.Host, ServerHostPort = far.Port });
            return Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            await _far.DisposeAsync();
            await StandIn.DisposeAsync();
        }
    }

    public class SpeedTestRunnerTests : IClassFixture<Servers>
    {
        readonly Servers _servers;

        public SpeedTestRunnerTests(Servers servers)
        {
            _servers = servers;
        }

        // InitialiseCore keeps its first instance for the whole process: each test starts from a new one.
        static ISpeedTestCore NewCore(string apiBaseUrl)
        {
            typeof(SpeedTestRunner).GetProperty(nameof(SpeedTestRunner.Instance)).SetValue(null, null);
            var api = new Uri(apiBaseUrl);
            // Two threads and one- and two-second test lengths keep each speed measurement short.
            return SpeedTestRunner.InitialiseCore(new SpeedTestConfig
            {
                APIHostDomainName = api.Host,
                APIHostPort = api.Port,
                MaxThreads = 2,
                DownloadTestLengthInSeconds = 1,
                UploadTestLengthInSeconds = 2
            }, null);
        }

        [Fact]
        public void SpeedTestRunsOnTheServerWithTheLowestLatency()
        {
            var core = NewCore(_servers.StandIn.BaseUrl);

            Assert.True(core.RefreshServerList());
            core.UpdateLatencyData();
            var best = core.GetBestServerForTesting();

            // The nearby server wins, not "far", even though "far" comes first in the list.
            Assert.Equal("1", best.ServerID);
            Assert.True(core.CalcDownloadSpeed(best) > 0);
            Assert.True(core.CalcUploadSpeed(best) > 0);
        }

        [Fact]
        public async Task EmptyServerListLeavesNoServerToTest()
        {
            await using var standIn = SpeedTestStandIn.Start();
            standIn.Servers.Clear();
            var core = NewCore(standIn.BaseUrl);

            Assert.True(core.RefreshServerList());
            Assert.Equal(0, core.UpdateLatencyData());
            Assert.Null(core.GetBestServerForTesting());
            // With no server chosen, the download speed comes back as 0 rather than an exception.
            Assert.Equal(0, core.CalcDownloadSpeed(null));
        }
    }
}
