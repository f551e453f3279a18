using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evnerex.ElasticSearch;
using log4net;
using log4net.Config;
using Stubs.ElasticSearch;
using Xunit;

namespace ElasticSearch.Tests
{
    public class ElasticAppenderTests
    {
        private static ILog CreateLogger(ElasticSearchStub stub, string apiKey, string indexName, int serverTimeOut = 5000)
        {
            var uri = new Uri(stub.Url);
            var appender = new ElasticAppender
            {
                Server = uri.Host,
                Port = uri.Port,
                APIKey = apiKey,
                IndexName = indexName,
                ServerTimeOut = serverTimeOut,
                Environment = "test"
            };
            appender.ActivateOptions();
            var repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            BasicConfigurator.Configure(repository, appender);
            return LogManager.GetLogger(repository.Name, "Tracker.Sync");
        }

        private static string TodaysIndex(string indexName) => indexName + "-" + DateTime.UtcNow.ToString("yyyyMMdd");

        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
        }

        [Fact]
        public async Task LoggedEventsReachTheServerAsEcsDocuments()
        {
            var stub = await ElasticSearchStub.StartAsync("secret");
            var log = CreateLogger(stub, "secret", "applogs");

            log.Info("Session started");
            log.Error("Upload failed", new InvalidOperationException("token expired"));
            log.Logger.Repository.Shutdown();

            WaitFor(() => stub.Documents(TodaysIndex("applogs")).Count == 2);
            var docs = stub.Documents(TodaysIndex("applogs"));
            Assert.Equal(2, docs.Count);
            var info = docs.Single(d => (string)d["log"]["level"] == "INFO");
            Assert.Equal("Session started", (string)info["message"]);
            Assert.Equal("Tracker.Sync", (string)info["log"]["logger"]);
            Assert.Equal(System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString(), (string)info["host"]["architecture"]);
            Assert.Equal("test", (string)info["service"]["environment"]);
            Assert.EndsWith(".Logs", (string)info["event"]["dataset"]);
            Assert.Equal("logs", (string)info["data_stream"]["type"]);
            var error = docs.Single(d => (string)d["log"]["level"] == "ERROR");
            Assert.Equal("token expired", (string)error["error"]["message"]);
            Assert.Equal("InvalidOperationException", (string)error["error"]["type"]);
            await stub.App.StopAsync();
        }

        [Fact]
        public async Task EventsReachTheServerWhenNoServerTimeOutIsSet()
        {
            var stub = await ElasticSearchStub.StartAsync("secret");
            var log = CreateLogger(stub, "secret", "untimed", serverTimeOut: 0);
            log.Info("Sent without a time-out");
            log.Logger.Repository.Shutdown();

            WaitFor(() => stub.Documents(TodaysIndex("untimed")).Count > 0);
            Assert.Single(stub.Documents(TodaysIndex("untimed")));
            await stub.App.StopAsync();
        }

        [Fact]
        public async Task EventsSentWithAWrongKeyAreRefusedAndNotStored()
        {
            var stub = await ElasticSearchStub.StartAsync("secret");
            var refused = CreateLogger(stub, "wrong", "refused");
            refused.Warn("Refused event");
            refused.Logger.Repository.Shutdown();
            var accepted = CreateLogger(stub, "secret", "refused");
            accepted.Warn("Accepted event");
            accepted.Logger.Repository.Shutdown();

            WaitFor(() => stub.Documents(TodaysIndex("refused")).Count > 0);
            Thread.Sleep(300);
            Assert.Equal(new[] { "Accepted event" }, stub.Documents(TodaysIndex("refused")).Select(d => (string)d["message"]));
            await stub.App.StopAsync();
        }
    }
}
