/*
 * A log4net appender that collects events in log4net's buffer and ships them to Elasticsearch in
 * batches. The constructor sets the buffering defaults and gathers host and process details once.
 * ActivateOptions, which log4net calls after assigning the configured properties, creates the REST
 * client and stamps the environment. When the buffer flushes, SendBuffer turns each event into an
 * ECSMessage, packs them into one bulk body and hands it to a background task without waiting for
 * the result.
 */
using log4net.Appender;
using log4net.Core;
using Evnerex.ElasticSearch.Elastic;
using Evnerex.ElasticSearch.Models;
using Evnerex.ElasticSearch.Utils;
using System;
using System.Threading.Tasks;

namespace Evnerex.ElasticSearch
{
    public class ElasticAppender : BufferingAppenderSkeleton
    {
        public bool Active { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string APIKey { get; set; }
        public string IndexName { get; set; }
        public string IndexType { get; set; }
        public bool UseSSL { get; set; }
        public int ServerTimeOut { get; set; }
        public string Environment { get; set; }

        private readonly ECSMessageStaticConfiguration _staticConfig;
        private ElasticRestClient _elasticClient;

        public ElasticAppender()
        {
            BufferSize = 100;
            Lossy = false;

            // Fixing these fields captures the message, thread name, exception and properties on
            // the logging thread, before the event waits in the buffer.
            Fix = FixFlags.Message | FixFlags.ThreadName | FixFlags.Exception | FixFlags.Properties;

            Name = "ElasticAppender";
            Active = true;
            _staticConfig = new ECSMessageStaticConfiguration();
            _staticConfig.InitWithDefault();
        }

        private string GetIndexName()
        {
            // Runs when the background send starts, so IndexName "app" gives "app-" plus the
            // eight-digit UTC day, and a batch is filed under the day it is sent.
            return IndexName + "-" + DateTime.UtcNow.ToString("yyyyMMdd");
        }

        public override void ActivateOptions()
        {
            base.ActivateOptions();

            _elasticClient = new ElasticRestClient(Server, Port, APIKey, ServerTimeOut, UseSSL);
            _staticConfig.ServiceEnvironment = Environment;
        }

        protected override void SendBuffer(LoggingEvent[] events)
        {
            try
            {
                // With Active false, the flushed events are discarded without being sent.
                if (events.Length > 0 && Active)
                {
                    ECSBulkMessage bulkUpdate = new ECSBulkMessage();
                    foreach (var e in events)
                    {
                        // An event that fails to convert is skipped, and the rest of the batch
                        // still goes out.
                        try
                        {
                            ECSMessage ecsMsg = new ECSMessage(e.TimeStampUtc, _staticConfig);
                            Log4NetECSMessageBuilder.PopulateECSMessage(e, ecsMsg);

                            bulkUpdate.AddMessage(ecsMsg);
                        }
                        catch { /* Do nothing */ }
                    }

                    // Not awaited, so SendBuffer returns before the post completes; send errors
                    // show up only as console output from BulkUpdateAsync.
                    Task.Run(async () =>
                    {
                        await _elasticClient.BulkUpdateAsync(GetIndexName(), IndexType, bulkUpdate);
                    }).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
