using System;
using System.Linq;
using Avalonia;
using CydaRel.Tracker.MacOS.MaintenanceComponent;

namespace CydaRel.Tracker.MacOS;

/// <summary>
/// The tracker's start. Started with --read-os-permissions it is MacOsPermissionsService's helper: it prints the
/// permissions and ends; otherwise it runs the Avalonia application (App).
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        if (args.Contains(MacOsPermissionsService.ReadPermissionsArgument))
        {
            MacOsPermissionsService.PrintStatuses();
            return;
        }

        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
