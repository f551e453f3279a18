// Stand-in for Xamarin.Forms' macOS platform services (Device.PlatformServices of Xamarin.Forms.Platform.macOS), so the
// Xamarin.Forms Mac app (008, 011) runs on Linux. Main-thread work goes to the AppKit stand-in's main thread, in the
// order it was queued; timers use System.Threading.Timer; nothing is drawn, so native views measure as empty.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.MacOS;

internal class MacPlatformServices : IPlatformServices
{
    private static readonly HttpClient Http = new HttpClient();
    private static readonly HashSet<Timer> Timers = new HashSet<Timer>();

    /// <summary>The stand-in has no UI thread affinity: Xamarin.Forms objects may be used from any thread.</summary>
    public bool IsInvokeRequired => false;

    public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

    public string RuntimePlatform => Device.macOS;

    public void BeginInvokeOnMainThread(Action action)
    {
        NSApplication.SharedApplication.BeginInvokeOnMainThread(action);
    }

    public Ticker CreateTicker()
    {
        return new MacTicker();
    }

    public Assembly[] GetAssemblies()
    {
        return AppDomain.CurrentDomain.GetAssemblies();
    }

    public string GetHash(string input)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
    }

    public string GetMD5Hash(string input)
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
    }

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
    {
        return FontSize(size);
    }

    /// <summary>Font sizes in points, around the 13 pt macOS system font.</summary>
    internal static double FontSize(NamedSize size)
    {
        switch (size)
        {
            case NamedSize.Micro:
                return 9;
            case NamedSize.Small:
            case NamedSize.Caption:
                return 11;
            case NamedSize.Medium:
            case NamedSize.Subtitle:
                return 17;
            case NamedSize.Large:
            case NamedSize.Title:
                return 22;
            case NamedSize.Header:
                return 28;
            default:
                return 13;
        }
    }

    /// <summary>No platform colour is known by name.</summary>
    public Color GetNamedColor(string name)
    {
        return Color.Default;
    }

    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
    {
        return Http.GetStreamAsync(uri, cancellationToken);
    }

    public IIsolatedStorageFile GetUserStoreForApplication()
    {
        var name = Assembly.GetEntryAssembly()?.GetName().Name ?? "XamarinForms";
        return new FolderStorage(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), name, "IsolatedStorage"));
    }

    public void OpenUriAction(Uri uri)
    {
        Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true })?.Dispose();
    }

    /// <summary>Calls the callback on the main thread every interval until it returns false.</summary>
    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => BeginInvokeOnMainThread(() =>
        {
            if (callback())
            {
                timer.Change(interval, Timeout.InfiniteTimeSpan);
                return;
            }

            lock (Timers)
            {
                Timers.Remove(timer);
            }

            timer.Dispose();
        }));
        lock (Timers)
        {
            Timers.Add(timer);
        }

        timer.Change(interval, Timeout.InfiniteTimeSpan);
    }

    public void QuitApplication()
    {
        NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
    }

    /// <summary>There are no native views to measure.</summary>
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
    {
        return new SizeRequest(Size.Zero);
    }

    /// <summary>Sends animation ticks about 60 times a second on the main thread while animations run.</summary>
    private class MacTicker : Ticker
    {
        private readonly Timer _timer;

        public MacTicker()
        {
            _timer = new Timer(_ => NSApplication.SharedApplication.BeginInvokeOnMainThread(() => SendSignals()));
        }

        protected override void EnableTimer()
        {
            _timer.Change(16, 16);
        }

        protected override void DisableTimer()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }

    /// <summary>The application's isolated storage as a folder.</summary>
    private class FolderStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public FolderStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Full(path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Full(path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        private string Full(string path)
        {
            return Path.Combine(_root, path);
        }
    }
}
