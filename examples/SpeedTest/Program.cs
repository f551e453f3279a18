using System;
using EltaNor;
using EltaNor.Utility;

// Runs a short speed test against the Speedtest API host given as the first argument (default: the stand-in
// on http://127.0.0.1:5070) and prints the chosen server, its latency and both speeds.
var apiHost = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:5070");
// Uri.Port supplies the scheme's default when the argument names none: 443 for https, 80 for http.
var config = new SpeedTestConfig
{
    APIHostDomainName = apiHost.Host,
    APIHostPort = apiHost.Port,
    UseSSL = apiHost.Scheme == Uri.UriSchemeHttps,
    MaxThreads = 1,
    DownloadTestLengthInSeconds = 2,
    UploadTestLengthInSeconds = 2,
    Debug = false
};

var core = SpeedTestRunner.InitialiseCore(config, new ConsoleLogger());
if (!core.RefreshServerList())
{
    Console.WriteLine("Could not read the server list from " + apiHost);
    return 1;
}
core.UpdateLatencyData();
var server = core.GetBestServerForTesting();
// With no usable server the run ends with exit code 1, the same as when the server list cannot be
// read.
if (server == null)
{
    Console.WriteLine("No server available");
    return 1;
}
Console.WriteLine($"Server: {server.ServerID} {server.ServerName} ({SpeedTestRunner.GetServerAPIBaseURL(server)})");
Console.WriteLine($"Latency: {server.LastLatencyPing}ms");
Console.WriteLine("Download: " + core.BitsPerSecondDisplayStr(core.CalcDownloadSpeed(server)));
Console.WriteLine("Upload: " + core.BitsPerSecondDisplayStr(core.CalcUploadSpeed(server)));
return 0;

class ConsoleLogger : ISpeedTestLogger
{
    public void Info(string message) => Console.WriteLine("INFO " + message);
    public void Warn(string message) => Console.WriteLine("WARN " + message);
    public void Error(string message, Exception exception) => Console.WriteLine("ERROR " + message + " " + exception);
    public void Debug(string message) => Console.WriteLine("DEBUG " + message);
}
