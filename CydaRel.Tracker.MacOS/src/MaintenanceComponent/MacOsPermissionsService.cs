/*
 * Watches macOS events (wake, unlock, accessibility and privacy changes, and launches of the
 * listed apps) and reads the privacy permissions once each burst of events settles. It compares
 * each reading with the statuses in a JSON state file and turns every difference into a pending
 * change. The state is saved, then the full status list and a batch of pending changes are posted
 * to the user's backend. A single semaphore keeps checks from overlapping. Pending changes stay in
 * the file until the site answers that it stored them, so they outlive failed sends and restarts.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using AppKit;
using AVFoundation;
using CoreFoundation;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.MacOS.MaintenanceComponent;

/// <summary>Tracks the macOS privacy permissions and reports their changes with UpsertDeviceOsPermissions.</summary>
/// <remarks>
/// The permissions are read by a helper process started with <c>--read-os-permissions</c>, which prints them to
/// stdout; if that fails they are read in this process.
/// </remarks>
public class MacOsPermissionsService : IOsPermissionsService
{
    /// <summary>
    /// One client is shared by every send. A POST that takes over a minute throws, and RefreshAsync
    /// logs the exception.
    /// </summary>
    private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(1) };

    /// <summary>
    /// Relative path that SendAsync appends to the user's backend base URL.
    /// </summary>
    private const string ApiUrl = "api/Computers/UpsertDeviceOsPermissions";

    /// <summary>
    /// These strings are saved and sent as they are. RefreshAsync compares them as plain strings,
    /// so renaming one makes every saved status look changed.
    /// </summary>
    private const string Granted = "Granted";
    private const string Denied = "Denied";
    private const string NotDetermined = "NotDetermined";
    private const string Restricted = "Restricted";
    /// <summary>
    /// Marks a status that could not be read; RefreshAsync lets it replace only a missing or
    /// NotInstalled status.
    /// </summary>
    private const string Unknown = "Unknown";
    /// <summary>
    /// Comes only from ReadAutomation, when no app with the bundle id is found.
    /// </summary>
    private const string NotInstalled = "NotInstalled";

    /// <summary>The biggest batch one UpsertDeviceOsPermissions call takes.</summary>
    private const int MaxChangesPerSend = 200;

    private readonly ILoggingManager _loggingManager;
    private readonly IInMemoryDb _inMemoryDb;
    private readonly IConfigManager _configManager;
    private readonly IApplicationDateTimeService _dateTimeService;

    /// <summary>
    /// Allows one RefreshAsync at a time, so two checks cannot both load, change and save the state
    /// file.
    /// </summary>
    private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Keeps the registration objects referenced for the service's lifetime.
    /// </summary>
    private readonly List<object> _observers = new List<object>();

    /// <summary>
    /// Start sets this to 1 atomically, so only the first call registers observers.
    /// </summary>
    private int _started;
    /// <summary>
    /// Event counter; OnOsEvent compares its own number with the latest to drop all but the last
    /// event of a burst.
    /// </summary>
    private int _lastEvent;

    /// <summary>
    /// Content of the state file: the last status per key, plus changes the site has not yet
    /// confirmed.
    /// </summary>
    public class State
    {
        /// <summary>
        /// Keyed by permission name, e.g. Camera or Automation:com.apple.Safari. When empty, the
        /// next check marks its changes Initial.
        /// </summary>
        public Dictionary<string, string> LastStatuses { get; set; } = new();
        public List<Change> PendingChanges { get; set; } = new();
    }

    public class Change
    {
        public string Key { get; set; } = string.Empty;
        /// <summary>
        /// Null when the key had no status before, as on the first check.
        /// </summary>
        public string? OldStatus { get; set; }
        public string NewStatus { get; set; } = string.Empty;
        public DateTime DetectedAtUtc { get; set; }
        /// <summary>
        /// Initial on the first check, otherwise the refresh reason, e.g. Wake or
        /// AppOpened:com.google.Chrome.
        /// </summary>
        public string Reason { get; set; } = string.Empty;
    }

    // ── The permissions ──

    private static readonly string[] AutomatedApps = { "com.apple.systemevents", "com.apple.Safari", "com.google.Chrome", "com.microsoft.edgemac" };
    /// <summary>
    /// Each Automation key is this prefix plus a bundle id from AutomatedApps.
    /// </summary>
    private const string AutomationKeyPrefix = "Automation:";

    private const string AppOpenedReason = "AppOpened:";

    /// <summary>
    /// ReadAllAsync starts a copy of the current executable with this argument, and in that process
    /// PrintStatuses prints the readings.
    /// </summary>
    internal const string ReadPermissionsArgument = "--read-os-permissions";

    // AEDeterminePermissionToAutomateTarget asks, with prompting off, whether the target app accepts AppleEvents
    // from this app.
    private const string CoreServices = "/System/Library/Frameworks/CoreServices.framework/CoreServices";
    private const uint TypeApplicationBundleId = 0x6275_6E64;    // 'bund'
    private const uint TypeWildCard = 0x2A2A_2A2A;               // '****'
    /// <summary>
    /// ReadAutomation maps these result codes to Denied, NotDetermined and Unknown.
    /// </summary>
    private const int AeEventNotPermitted = -1743;
    private const int AeWouldRequireUserConsent = -1744;
    private const int ProcNotFound = -600;

    /// <summary>
    /// The caller allocates the buffer that result points to; a nonzero return means no descriptor
    /// was created.
    /// </summary>
    [DllImport(CoreServices)]
    private static extern short AECreateDesc(uint typeCode, byte[] dataPtr, nint dataSize, nint result);

    [DllImport(CoreServices)]
    private static extern short AEDisposeDesc(nint desc);

    /// <summary>
    /// target is the descriptor from AECreateDesc; 0 means allowed, anything else is an error code.
    /// </summary>
    [DllImport(CoreServices)]
    private static extern int AEDeterminePermissionToAutomateTarget(
        nint target, uint eventClass, uint eventId, [MarshalAs(UnmanagedType.I1)] bool askUserIfNeeded);

    [DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics")]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool CGPreflightScreenCaptureAccess();

    [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool AXIsProcessTrusted();

    /// <summary>
    /// ReadInThisProcess maps the results 0, 1 and 2 to Granted, Denied and NotDetermined.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
    private static extern uint IOHIDCheckAccess(uint requestType);

    public MacOsPermissionsService(ILoggingManager loggingManager, IInMemoryDb inMemoryDb, IConfigManager configManager, IApplicationDateTimeService dateTimeService)
    {
        _loggingManager = loggingManager;
        _inMemoryDb = inMemoryDb;
        _configManager = configManager;
        _dateTimeService = dateTimeService;
    }

    public void Start()
    {
        // Exchange returns the previous value, so only the first call sees 0; later calls add no
        // duplicate observers.
        if (Interlocked.Exchange(ref _started, 1) == 1)
        {
            return;
        }

        // Each registration goes through Observe, so one that throws is logged and the rest still
        // register.
        Observe(() => NSWorkspace.Notifications.ObserveDidWake((_, _) => OnOsEvent("Wake")));
        Observe(() => CFNotificationCenter.Distributed.AddObserver("com.apple.screenIsUnlocked", null,
            (_, _) => OnOsEvent("Unlock"), CFNotificationSuspensionBehavior.DeliverImmediately));
        Observe(() => CFNotificationCenter.Distributed.AddObserver("com.apple.accessibility.api", null,
            (_, _) => OnOsEvent("AccessibilityChanged"), CFNotificationSuspensionBehavior.DeliverImmediately));
        Observe(() => CFNotificationCenter.Darwin.AddObserver("com.apple.tcc.access.changed", null,
            (_, _) => OnOsEvent("TccChanged"), CFNotificationSuspensionBehavior.DeliverImmediately));
        // Other launches are ignored; an app in AutomatedApps triggers a check with its bundle id
        // in the reason.
        Observe(() => NSWorkspace.Notifications.ObserveDidLaunchApplication((_, args) =>
        {
            var bundleId = args.Application?.BundleIdentifier;
            if (bundleId != null && AutomatedApps.Contains(bundleId))
            {
                OnOsEvent(AppOpenedReason + bundleId);
            }
        }));
        // Also watches launches through key-value observing of runningApplications, handling only
        // insertions. OnOsEvent's delay merges these with the launch notification.
        Observe(() => NSWorkspace.SharedWorkspace.AddObserver("runningApplications", NSKeyValueObservingOptions.New, change =>
        {
            if (change.Change != NSKeyValueChange.Insertion || change.NewValue is not NSArray apps)
            {
                return;
            }

            for (nuint i = 0; i < apps.Count; i++)
            {
                var bundleId = apps.GetItem<NSRunningApplication>(i)?.BundleIdentifier;
                if (bundleId != null && AutomatedApps.Contains(bundleId))
                {
                    OnOsEvent(AppOpenedReason + bundleId);
                }
            }
        }));

        // Runs off the calling thread. The Startup reason makes this first check send even with no
        // changes.
        Task.Run(() => RefreshAsync("Startup"));
    }

    /// <summary>
    /// Loads the state, reads the current statuses, records each difference as a pending change,
    /// saves and sends. Exceptions are logged, not rethrown, and the lock is always released.
    /// </summary>
    public async Task RefreshAsync(string reason)
    {
        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            var now = UtcNow();
            var state = LoadState();
            // If the state file is lost or unreadable, the next check counts as the first again.
            var firstCheck = state.LastStatuses.Count == 0;

            foreach (var (key, status) in await ReadAllAsync().ConfigureAwait(false))
            {
                // oldStatus is null for a key never seen.
                state.LastStatuses.TryGetValue(key, out var oldStatus);
                if (status == oldStatus)
                {
                    continue;
                }

                // A status that could not be read does not replace a known one.
                if (status == Unknown && oldStatus != null && oldStatus != NotInstalled)
                {
                    // Example: Accessibility saved as Granted and read as Unknown is skipped; an
                    // Automation key saved as NotInstalled and read as Unknown is recorded.
                    continue;
                }

                state.PendingChanges.Add(new Change
                {
                    Key = key,
                    OldStatus = oldStatus,
                    NewStatus = status,
                    DetectedAtUtc = now,
                    Reason = firstCheck ? "Initial" : reason
                });
                // The new status is stored at once, so the saved file holds it even if the send
                // below fails. The change stays pending until the site confirms it.
                state.LastStatuses[key] = status;
            }

            // Saved before sending, so new changes survive a send that throws.
            SaveState(state);

            // Changes left over from earlier failed sends count too, so any event retries them.
            // Startup and Refresh send the status list even with nothing pending.
            if (state.PendingChanges.Count > 0 || reason == "Startup" || reason == "Refresh")
            {
                await SendAsync(state, reason).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _loggingManager.Error("[OsPermissions] check (" + reason + ") failed", ex);
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>Checks the permissions two seconds after the last of a burst of events.</summary>
    private void OnOsEvent(string reason)
    {
        // Each event takes a number, and after two seconds it refreshes only if no newer event has
        // come. Example: events 5 and 6 arrive one second apart; when event 5's delay ends the
        // counter is 6, so only event 6 refreshes, with its own reason.
        var thisEvent = Interlocked.Increment(ref _lastEvent);
        // The task is not awaited; RefreshAsync logs its own errors.
        Task.Delay(2000)
            .ContinueWith(_ => thisEvent == Volatile.Read(ref _lastEvent) ? RefreshAsync(reason) : Task.CompletedTask)
            .Unwrap();
    }

    /// <summary>Reads the permissions in a helper process, falling back to this process if that fails.</summary>
    private async Task<List<(string Name, string Status)>> ReadAllAsync()
    {
        Process? helper = null;
        try
        {
            // Starts the same executable with the read argument and redirects its stdout so the
            // lines can be parsed.
            helper = Process.Start(new ProcessStartInfo(Environment.ProcessPath!, ReadPermissionsArgument)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });

            // Waits at most ten seconds for the helper's output. On timeout WaitAsync throws, and
            // the fallback below reads the permissions instead.
            var lines = (await helper!.StandardOutput.ReadToEndAsync().WaitAsync(TimeSpan.FromSeconds(10)).ConfigureAwait(false))
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            // Lines starting with # come from FailLogged; they are logged as warnings, not parsed
            // as statuses.
            foreach (var line in lines.Where(line => line.StartsWith('#')))
            {
                _loggingManager.Warn("[OsPermissions] " + line.TrimStart('#', ' '));
            }

            // Splits on the first '=' only; lines without one are dropped.
            var statuses = lines
                .Where(line => !line.StartsWith('#'))
                .Select(line => line.Split('=', 2))
                .Where(parts => parts.Length == 2)
                .Select(parts => (Name: parts[0], Status: parts[1]))
                .ToList();

            // Five fixed permissions plus one per automated app.
            if (statuses.Count == 5 + AutomatedApps.Length)
            {
                // With four entries in AutomatedApps that is nine lines; any other count falls
                // through to the in-process read.
                return statuses;
            }

            _loggingManager.Warn($"[OsPermissions] the fresh read gave {statuses.Count} permission(s); reading them in the tracker");
        }
        catch (Exception ex)
        {
            _loggingManager.Error("[OsPermissions] could not read the permissions fresh; reading them in the tracker", ex);
        }
        finally
        {
            try
            {
                // Gives the helper one second to exit, then kills it; errors from a process that
                // already exited are ignored.
                if (helper != null && !helper.WaitForExit(1000))
                {
                    helper.Kill();
                }
            }
            catch (Exception)
            {
            }

            helper?.Dispose();
        }

        // This read skips Automation, so those keys come back Unknown and keep their saved status
        // unless it is missing or NotInstalled.
        return ReadInThisProcess(automation: false).ToList();
    }

    /// <summary>The helper's side: reads the permissions in this process, including whether it may drive each of
    /// AutomatedApps, and prints them, <c>name=status</c>.</summary>
    internal static void PrintStatuses()
    {
        // One name=status line per key, in the format ReadAllAsync parses.
        foreach (var (name, status) in ReadInThisProcess(automation: true))
        {
            Console.WriteLine(name + "=" + status);
        }
    }

    /// <remarks>
    /// The Automation lines are read only on request; otherwise they are reported as Unknown.
    /// </remarks>
    private static IEnumerable<(string Name, string Status)> ReadInThisProcess(bool automation)
    {
        // Read wraps each probe, so one that throws yields Unknown and the rest still run. The
        // five fixed keys come first, then one per app.
        yield return ("ScreenRecording", Read(() => CGPreflightScreenCaptureAccess() ? Granted : Denied));
        yield return ("Accessibility", Read(() => AXIsProcessTrusted() ? Granted : Denied));
        yield return ("InputMonitoring", Read(() => IOHIDCheckAccess(1 /* kIOHIDRequestTypeListenEvent */) switch
        {
            0 => Granted,
            1 => Denied,
            2 => NotDetermined,
            _ => Unknown
        }));
        yield return ("Camera", Read(() => FromAv(AVCaptureDevice.GetAuthorizationStatus(AVAuthorizationMediaType.Video))));
        yield return ("Microphone", Read(() => FromAv(AVCaptureDevice.GetAuthorizationStatus(AVAuthorizationMediaType.Audio))));
        foreach (var app in AutomatedApps)
        {
            yield return (AutomationKeyPrefix + app, automation ? Read(() => ReadAutomation(app)) : Unknown);
        }
    }

    private static string ReadAutomation(string bundleId)
    {
        // The URL only shows whether the app is found; a missing app gives NotInstalled without
        // any AppleEvent call.
        using (var url = NSWorkspace.SharedWorkspace.UrlForApplication(bundleId))
        {
            if (url == null)
            {
                return NotInstalled;
            }
        }

        var desc = Marshal.AllocHGlobal(32);   // sizeof(AEAddressDesc)
        try
        {
            // Zeroes the buffer before AECreateDesc fills it.
            Marshal.Copy(new byte[32], 0, desc, 32);

            var bytes = Encoding.UTF8.GetBytes(bundleId);
            // Addresses the app by the UTF-8 bytes of its bundle id. If creation fails, Unknown is
            // returned with nothing to dispose.
            if (AECreateDesc(TypeApplicationBundleId, bytes, bytes.Length, desc) != 0)
            {
                return Unknown;
            }

            try
            {
                // Wildcards ask about any event class and id; false means no prompt is shown.
                var result = AEDeterminePermissionToAutomateTarget(desc, TypeWildCard, TypeWildCard, false);
                // Example: -1744 gives NotDetermined and -1743 gives Denied. A lower code such as
                // -1750 is printed as a # line and gives Unknown.
                if (result <= AeEventNotPermitted) { return result == AeWouldRequireUserConsent ? NotDetermined : result == AeEventNotPermitted ? Denied : FailLogged(bundleId, result); }
                // -600 gives Unknown without printing a # line.
                if (result == ProcNotFound) { return Unknown; }
                // Any other nonzero code is printed and gives Unknown.
                if (result != 0) { return FailLogged(bundleId, result); }
                return Granted;
            }
            finally
            {
                // Frees the descriptor's contents; the outer finally then frees the buffer that
                // held it.
                AEDisposeDesc(desc);
            }
        }
        finally
        {
            Marshal.FreeHGlobal(desc);
        }
    }

    /// <remarks>
    /// Prints an unexpected result as a <c>#</c> line, which the tracker logs.
    /// </remarks>
    private static string FailLogged(string bundleId, int result)
    {
        // Only PrintStatuses reaches this, so the line goes to the pipe that ReadAllAsync reads.
        Console.WriteLine($"# Automation check of {bundleId} returned {result}");
        return Unknown;
    }

    /// <summary>
    /// Any AVFoundation status not listed gives Unknown.
    /// </summary>
    private static string FromAv(AVAuthorizationStatus status) => status switch
    {
        AVAuthorizationStatus.Authorized => Granted,
        AVAuthorizationStatus.Denied => Denied,
        AVAuthorizationStatus.Restricted => Restricted,
        AVAuthorizationStatus.NotDetermined => NotDetermined,
        _ => Unknown
    };

    /// <summary>
    /// Any exception becomes Unknown, which RefreshAsync does not let overwrite a known status.
    /// </summary>
    private static string Read(Func<string> read)
    {
        try { return read(); }
        catch (Exception) { return Unknown; }
    }

    /// <summary>
    /// Sends nothing if the user, company, device id or base URL is missing; the changes stay
    /// pending.
    /// </summary>
    private async Task SendAsync(State state, string reason)
    {
        var userContext = _inMemoryDb.UserContextAppEntity;
        var deviceId = _inMemoryDb.DeviceContextAppEntity?.DeviceId;
        var baseUrl = userContext?.BackendBasePath?.Trim().TrimEnd('/') ?? string.Empty;

        // An empty Guid counts as no company.
        if (userContext?.CompanyId is null || userContext.CompanyId == Guid.Empty || string.IsNullOrWhiteSpace(deviceId) || baseUrl.Length == 0)
        {
            return;
        }

        // Trailing slashes and letter case are ignored when comparing the two URLs.
        if (string.Equals(baseUrl, _configManager.CydaRelApiUrl?.Trim().TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
        {
            // The site's own backend URL is not known yet; the changes are kept until it is.
            _loggingManager.Warn($"[OsPermissions] not sent ({reason}): no site backend URL yet, {state.PendingChanges.Count} change(s) kept");
            return;
        }

        // At most MaxChangesPerSend changes go out in one message.
        var changesToSend = state.PendingChanges.Take(MaxChangesPerSend).ToList();

        // Permissions holds every saved status, not only the changed ones.
        var payload = JsonConvert.SerializeObject(new
        {
            CompanyId = userContext.CompanyId,
            ComputerId = deviceId,
            Permissions = state.LastStatuses.Select(p => new { PermissionKey = p.Key, Status = p.Value }).ToList(),
            Changes = changesToSend
        });

        var url = $"{baseUrl}/{ApiUrl}";
        using var content = new StringContent(payload, Encoding.UTF8, "application/json");

        // Changes that were not stored stay in the state file and are sent with the next check.
        using var response = await Http.PostAsync(url, content).ConfigureAwait(false);
        // The status code is not checked here; IsStored decides by the body alone.
        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (!IsStored(body))
        {
            _loggingManager.Warn($"[OsPermissions] not stored by the site ({reason}), {state.PendingChanges.Count} change(s) kept; {url} HTTP {(int)response.StatusCode}: {body}");
            return;
        }

        // Only the changes that were sent are removed; any added meanwhile go out with the next message.
        state.PendingChanges.RemoveAll(changesToSend.Contains);
        // Saved again so confirmed changes are not resent after a restart.
        SaveState(state);

        _loggingManager.Info($"[OsPermissions] sent ({reason}): {string.Join(", ", state.LastStatuses.Select(p => $"{p.Key}={p.Value}"))}; {changesToSend.Count} change(s)");
    }

    /// <summary>The current time from the application's clock, or the system's if that fails.</summary>
    private DateTime UtcNow()
    {
        try
        {
            return _dateTimeService.GetCurrentUtcDateTime().RunningDateTime;
        }
        catch (Exception)
        {
            return DateTime.UtcNow;
        }
    }

    /// <summary>Did the site keep the message? It answers with a JSON message with <c>Success</c> and <c>Data</c>,
    /// so the body matters and the status code is not enough.</summary>
    private static bool IsStored(string response)
    {
        try
        {
            // A blank body gives false, and a body that is not JSON throws and gives false.
            // Example: {"Success":true,"Data":"stored"} counts as stored; Success true with other
            // Data does not.
            var message = string.IsNullOrWhiteSpace(response) ? null : JObject.Parse(response);
            return message?.GetValue("Success", StringComparison.OrdinalIgnoreCase)?.Value<bool>() == true
                   && string.Equals(message.GetValue("Data", StringComparison.OrdinalIgnoreCase)?.ToString(), "Stored", StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Rebuilt from the configuration on every access.
    /// </summary>
    private string StatePath => Path.Combine(_configManager.CydaRelDBPathNew, _configManager.ProductModuleName, "OsPermissionsState.json");

    private State LoadState()
    {
        try
        {
            if (File.Exists(StatePath))
            {
                var loaded = JsonConvert.DeserializeObject<State>(File.ReadAllText(StatePath));
                // A file whose content leaves either collection null is treated as absent, and the
                // next check then counts as the first.
                if (loaded?.LastStatuses != null && loaded.PendingChanges != null)
                {
                    return loaded;
                }
            }
        }
        catch (Exception ex)
        {
            _loggingManager.Error("[OsPermissions] could not read the state file", ex);
        }

        return new State();
    }

    private void SaveState(State state)
    {
        // The state file carries the statuses and pending changes across sendings and restarts.
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StatePath)!);
            // The state goes to a .tmp file first and is moved over the old one, so a failed write
            // leaves the previous file intact. Errors are only logged.
            File.WriteAllText(StatePath + ".tmp", JsonConvert.SerializeObject(state));
            File.Move(StatePath + ".tmp", StatePath, overwrite: true);
        }
        catch (Exception ex)
        {
            _loggingManager.Error("[OsPermissions] could not save the state file", ex);
        }
    }

    /// <remarks>
    /// Registers an OS event after which the permissions are checked again, and keeps the registration alive.
    /// </remarks>
    private void Observe(Func<object> register)
    {
        try
        {
            // Runs the registration here, so a throw skips only this event.
            _observers.Add(register());
        }
        catch (Exception ex)
        {
            _loggingManager.Error("[OsPermissions] could not watch an OS event", ex);
        }
    }
}
