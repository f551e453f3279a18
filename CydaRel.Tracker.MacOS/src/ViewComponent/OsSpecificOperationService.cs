using System.Diagnostics;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;

namespace CydaRel.Tracker.MacOS.ViewComponent;

/// <summary>
/// The host's end of the platform actions: the Avalonia desktop lifetime ends the program, a downloaded file loses
/// macOS's quarantine mark.
/// </summary>
public class OsSpecificOperationService : IOsSpecificOperationService
{
    /// <summary>
    /// Removes the quarantine mark macOS puts on downloaded files; elsewhere nothing blocks a file that exists.
    /// </summary>
    public bool UnblockFile(string fileName)
    {
        if (!OperatingSystem.IsMacOS())
        {
            return File.Exists(fileName);
        }

        using var xattr = Process.Start("xattr", new[] { "-d", "com.apple.quarantine", fileName });
        xattr.WaitForExit();
        return xattr.ExitCode == 0;
    }

    public void HideViewsOnSilentMode()
    {
        Dispatcher.UIThread.Post(() =>
        {
            foreach (var window in Lifetime?.Windows.ToList() ?? [])
            {
                window.Hide();
            }
        });
    }

    /// <summary>
    /// Closes the windows and ends the Avalonia lifetime, so Program.Main returns and the process ends.
    /// </summary>
    public void Shutdown()
    {
        Dispatcher.UIThread.Post(() => Lifetime?.Shutdown());
    }

    /// <summary>
    /// Starts a new copy once this one ends (a copy started while this one runs ends itself at start).
    /// </summary>
    public void Restart()
    {
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Process.Start(Environment.ProcessPath!);
        Shutdown();
    }

    private static IClassicDesktopStyleApplicationLifetime Lifetime => Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
}
