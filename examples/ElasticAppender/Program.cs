using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using log4net;
using log4net.Config;

// Logs a few events through ElasticAppender (configured by log4net.config), flushes them, and prints
// what the Elasticsearch stand-in holds for today's index.
var repository = LogManager.GetRepository(Assembly.GetEntryAssembly());
XmlConfigurator.Configure(repository, new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config")));
var log = LogManager.GetLogger(typeof(Program));

log.Debug("Example started");
log.Info("Tracking a day of work");
log.Warn("Break reminder skipped");
log.Error("Upload failed", new InvalidOperationException("storage token expired"));
LogManager.Flush(5000);

string index = "http://127.0.0.1:9200/applogs-" + DateTime.UtcNow.ToString("yyyyMMdd");
using var http = new HttpClient();
string count = "";
// The appender sends in the background: wait a little for the documents to arrive.
for (int i = 0; i < 50 && !count.Contains("\"count\":4"); i++)
{
    Thread.Sleep(100);
    count = http.GetStringAsync(index + "/_count").Result;
}

Console.WriteLine(count);
Console.WriteLine(http.GetStringAsync(index + "/_search").Result);
