// Stands in for the Speedtest API host and its test servers that 007 EltaNor calls (they cannot be had):
// GET /apiv1/GetServerList lists this stand-in itself, GET /apiv1/Ping answers PONG, GET /apiv1/Download sends
// SizeInBytes bytes as a server over a network would (in 4 KiB chunks, one every 10 ms), POST /apiv1/Upload reads
// the body and answers "bytes,ms" as measured here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace SpeedTest
{
    public class SpeedTestStandIn : IAsyncDisposable
    {
        const int ChunkSize = 4096;

        readonly byte[] _payload = new byte[ChunkSize];

        public WebApplication App { get; }

        public string BaseUrl { get; }

        /// <summary>
        /// The entries /apiv1/GetServerList answers with; starts with one entry for this stand-in's own host and port.
        /// </summary>
        public List<ServerEntry> Servers { get; } = new List<ServerEntry>();

        SpeedTestStandIn(WebApplication app)
        {
            App = app;
            Random.Shared.NextBytes(_payload);
            app.MapGet("/apiv1/GetServerList", () => Results.Json(Servers));
            app.MapGet("/apiv1/Ping", () => Results.Text("PONG"));
            app.MapGet("/apiv1/Download", Download);
            app.MapPost("/apiv1/Upload", Upload);
            app.Start();

            BaseUrl = app.Urls.First();
            var own = new Uri(BaseUrl);
            Servers.Add(new ServerEntry
            {
                ServerID = "1",
                ServerName = "SpeedTest stand-in " + own.Authority,
                ServerHostName = own.Host,
                ServerHostPort = own.Port,
                ServerUseSSL = own.Scheme == Uri.UriSchemeHttps
            });
        }

        /// <summary>
        /// Starts the stand-in; it listens on --urls from args, else on defaultUrl (port 0: a free loopback port).
        /// </summary>
        public static SpeedTestStandIn Start(string[] args = null, string defaultUrl = "http://127.0.0.1:0")
        {
            var builder = WebApplication.CreateBuilder(args ?? Array.Empty<string>());
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(defaultUrl);
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            return new SpeedTestStandIn(builder.Build());
        }

        async Task Download(HttpContext context, long sizeInBytes)
        {
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength = sizeInBytes;
            for (long left = sizeInBytes; left > 0; left -= ChunkSize)
            {
                if (left < sizeInBytes)
                {
                    await Task.Delay(10, context.RequestAborted);
                }
                await context.Response.Body.WriteAsync(_payload, 0, (int)Math.Min(left, ChunkSize), context.RequestAborted);
                await context.Response.Body.FlushAsync(context.RequestAborted);
            }
        }

        async Task<IResult> Upload(HttpRequest request)
        {
            var watch = Stopwatch.StartNew();
            var buffer = new byte[65536];
            long bytes = 0;
            int read;
            while ((read = await request.Body.ReadAsync(buffer, 0, buffer.Length, request.HttpContext.RequestAborted)) > 0)
            {
                bytes += read;
            }
            return Results.Text(bytes + "," + watch.Elapsed.TotalMilliseconds.ToString(CultureInfo.InvariantCulture));
        }

        public ValueTask DisposeAsync()
        {
            return App.DisposeAsync();
        }
    }

    /// <summary>
    /// One server list entry, as the API host sends it
    /// </summary>
    public class ServerEntry
    {
        public string ServerID { get; set; }

        public string ServerName { get; set; }

        public string ServerHostName { get; set; }

        public int? ServerHostPort { get; set; }

        public bool? ServerUseSSL { get; set; }

        public string ServerCountryCode { get; set; }
    }
}
