// Console start of the Speedtest stand-in for 007 EltaNor:
//   dotnet run --project stubs/SpeedTest -- --urls http://127.0.0.1:5070
using System;
using Microsoft.Extensions.Hosting;
using SpeedTest;

var standIn = SpeedTestStandIn.Start(args, "http://127.0.0.1:5070");
Console.WriteLine("SpeedTest stand-in listening on " + standIn.BaseUrl);
standIn.App.WaitForShutdown();
