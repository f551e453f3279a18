/*
 * Backs the task-tracker window by turning the task cache, the current task session, the tracker
 * mode and the in-memory store into bindable collections, display strings and flags, and by
 * forwarding start, stop, pause and resume requests to the tracker service. Cache, session, mode
 * and store events are marshalled to the UI thread and answered by raising change notifications
 * for the properties they affect, while a one-second timer re-raises the clock-driven ones. The
 * sidebar filter, selected project, search text and tab flags are shared state that VisibleRows,
 * the header and the empty-state texts all derive from, so every path that changes one raises the
 * whole dependent set. RebuildCollections recreates every row view model from the cache and then
 * reapplies running flags through UpdateRunningFlags. A start goes through the description-prompt
 * event only when the permission set requires a description and the tracker can start now.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker;

/// <summary>
/// Most properties here have no backing field and are recomputed on every read, so the view sees a
/// change only when some handler below raises that property's name.
/// </summary>
public class TaskTrackerViewModel : ViewModelBase, ITaskTrackerViewModel
{
    private readonly ITaskTrackerService _tracker;
    private readonly ITaskCacheService _cache;
    private readonly ITaskPrefetchService _prefetch;
    private readonly ITaskEventBatchSyncService _batchSync;
    private readonly IInMemoryDb _inMemoryDb;
    private readonly ITaskWrapper _taskWrapper;

    /// <summary>
    /// System.Threading.Timer calls back on a thread-pool thread; holding it in a field keeps it
    /// referenced for as long as the view model is.
    /// </summary>
    private readonly Timer _elapsedTimer;

    private string _searchText;
    /// <summary>
    /// The local calendar day that _completedTodaySeconds belongs to; EnsureWorkedTodayCurrent
    /// compares it with DateTime.Today and resets the tally once the day moves on.
    /// </summary>
    private DateTime _workedTodayDate = DateTime.Today;
    /// <summary>
    /// Seconds from finished session segments that ended today, added in OnSessionChanged;
    /// WorkedTodayDisplay uses it as a floor and as the base for the in-flight segment.
    /// </summary>
    private long _completedTodaySeconds;
    /// <summary>
    /// Starts as null, so the first timer tick always differs from the store's true/false answer
    /// and runs the running-flag refresh once.
    /// </summary>
    private bool? _lastActiveShiftForRunningFlags;
    /// <summary>
    /// The last ShiftDateDisplay value that was raised; starts as null, so the first
    /// RefreshShiftDate call raises even when the current value is empty.
    /// </summary>
    private string _lastShiftDateDisplay;

    /// <summary>
    /// Store property names that are passed on to OnInMemoryDbPropertyChanged; any other name is
    /// dropped before marshalling. Matching is ordinal and case-sensitive, and two entries are
    /// plain string literals, so a renamed store property must be updated here and in the handler's
    /// branches.
    /// </summary>
    private static readonly HashSet<string> InMemoryDbPropertiesOfInterest =
        new HashSet<string>(StringComparer.Ordinal)
        {
            nameof(IInMemoryDb.TimeSummaryAppEntity),
            nameof(IInMemoryDb.TrackerConfigFromServer),
            nameof(IInMemoryDb.UserContextAppEntity),
            nameof(ITaskTrackerMemory.CurrentTaskSession),
            "TaskCache",
            "IsCurrentlyOnFixedBreak",
            nameof(IInMemoryDb.FixedBreakTimings),
            nameof(IInMemoryDb.CurrentRunningFixedBreak),
            nameof(ITaskTrackerMemory.EttUserContext),
            nameof(IInMemoryDb.IsUserLogout)
        };

    /// <summary>
    /// The sidebar mode that VisibleRows, VisibleRowsHeader, EmptyTasksMessage and EmptyTasksHint
    /// switch on; it is reset to Recent by a non-blank search.
    /// </summary>
    private enum SidebarFilter { Recent, Starred, Projects }

    private SidebarFilter _sidebarFilter = SidebarFilter.Recent;
    private string _selectedProjectId;
    /// <summary>
    /// One-shot latch for the first-load project auto-select in RebuildCollections; once set, later
    /// cache rebuilds leave the user's sidebar choice alone.
    /// </summary>
    private bool _didInitialAutoSelect;
    /// <summary>
    /// A single instance that is cleared and refilled by RebuildActivityRows, so a binding to
    /// ActivityRows keeps following the same collection.
    /// </summary>
    private readonly ObservableCollection<ActivityTypeRowViewModel> _activityRows = new ObservableCollection<ActivityTypeRowViewModel>();
    /// <summary>
    /// The two tab flags are kept opposite by the tab commands; RaisePickerProps switches back to
    /// Tasks when the picked project has no activities.
    /// </summary>
    private bool _isTasksTabSelected = true;
    private bool _isActivitiesTabSelected;
    private bool _isProjectsExpanded = true;

    public TaskTrackerViewModel(
        ITaskTrackerService tracker,
        ITaskCacheService cache,
        ITaskPrefetchService prefetch,
        ITaskEventBatchSyncService batchSync,
        IInMemoryDb inMemoryDb,
        ITaskWrapper taskWrapper)
    {
        _tracker = tracker;
        _cache = cache;
        _prefetch = prefetch;
        _batchSync = batchSync;
        _inMemoryDb = inMemoryDb;
        _taskWrapper = taskWrapper;

        Favorites = new ObservableCollection<TaskRowViewModel>();
        Recents = new ObservableCollection<TaskRowViewModel>();
        Projects = new ObservableCollection<ProjectGroupViewModel>();

        // These four commands are created once; the sidebar, toggle and tab commands further down
        // are new RelayCommand instances on every property read.
        RefreshCommand = new RelayCommand(() => _prefetch.PrefetchAsync());
        EndAndBreakCommand = new RelayCommand(() => _tracker.EndTaskAndStartBreakAsync());
        TaskOnlyPauseCommand = new RelayCommand(() => _tracker.PauseAsync(TaskPauseReason.UserBreak));
        TaskOnlyResumeCommand = new RelayCommand(() => _tracker.ResumeAsync());

        // Every cache change rebuilds all lists; the handler runs on the UI thread because the
        // collections it clears are bound.
        _cache.CacheChanged += (_, __) => MarshalToUi(RebuildCollections);
        _tracker.SessionChanged += (s, e) => MarshalToUi(() => OnSessionChanged(s, e));
        // Mode changes take the head-of-queue path like the timer tick, so visibility and mode
        // labels update ahead of queued data-sync work.
        _tracker.ModeChanged += (s, e) => MarshalToUiAtNormalPriority(() => OnModeChanged(s, e));

        // If the store does not implement INotifyPropertyChanged, no store-driven updates arrive,
        // and only the timer, cache and tracker events refresh the view.
        if (_inMemoryDb is INotifyPropertyChanged idbChanged)
        {
            idbChanged.PropertyChanged += (s, e) =>
            {
                // Filtering on the raising thread keeps changes to unlisted properties from
                // queuing work on the UI thread at all.
                if (e?.PropertyName == null || !InMemoryDbPropertiesOfInterest.Contains(e.PropertyName)) return;
                MarshalToUi(() => OnInMemoryDbPropertyChanged(s, e));
            };
        }

        // The first build runs before the timer exists, so the lists are filled for the first
        // binding and the first-load project auto-select can already happen here.
        RebuildCollections();

        // First fires after one second and then once a second; ticks are skipped while
        // IsWindowVisible is false, so a hidden or logged-out window queues no UI work.
        _elapsedTimer = new Timer(_ =>
        {
            if (!IsWindowVisible) return;
            MarshalToUiAtNormalPriority(() =>
            {
                // Elapsed time and the pending count are only raised with a session; the remaining
                // properties also depend on shift and break data in the store.
                if (CurrentSession != null)
                {
                    OnPropertyChanged(nameof(ElapsedDisplay));
                    OnPropertyChanged(nameof(PendingEventsCount));
                }
                OnPropertyChanged(nameof(WorkedTodayDisplay));
                OnPropertyChanged(nameof(StartedAtDisplay));
                OnPropertyChanged(nameof(ShowStartedAt));
                OnPropertyChanged(nameof(IsOnFixedBreak));
                OnPropertyChanged(nameof(ShowFixedBreakBanner));
                OnPropertyChanged(nameof(BreakRemainingDisplay));
                OnPropertyChanged(nameof(OnBreakStartDisplay));
                OnPropertyChanged(nameof(HeaderStateKey));
                OnPropertyChanged(nameof(HeaderStatusLabel));
                OnPropertyChanged(nameof(WindowTitle));
                OnPropertyChanged(nameof(RunningUserLabel));
                RefreshShiftDate();

                // One emission when the active-shift bit flips so the start/stop
                // button labels refresh between data sync cycles.
                bool activeShiftNow = _inMemoryDb.IsThereAnActiveShiftNow();
                if (_lastActiveShiftForRunningFlags != activeShiftNow)
                {
                    _lastActiveShiftForRunningFlags = activeShiftNow;
                    UpdateRunningFlags();
                    UpdateActivityRowRunningFlags();
                    OnPropertyChanged(nameof(IsPickerProjectRunning));
                    OnPropertyChanged(nameof(IsPickerProjectOnlyRunning));
                    OnPropertyChanged(nameof(ProjectActionLabel));
                    OnPropertyChanged(nameof(ShowStartOnProjectButton));
                }
            });
        }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    // Cache/UI events originate on a non-UI thread.
    private void MarshalToUi(Action action)
    {
        // Without a wrapper the action runs inline on the caller's thread, which may be a timer or
        // event thread.
        if (_taskWrapper != null)
            _taskWrapper.ExecuteFunctionInUiThread("TaskTrackerViewModel rebuild", action);
        else
            action();
    }

    // Uses the head-of-queue dispatcher priority when the environment supports
    // it, so the 1 Hz seconds tick can't sit behind queued data-sync work.
    private void MarshalToUiAtNormalPriority(Action action)
    {
        try
        {
            // IPriorityTaskWrapper is an optional capability detected by a type test; wrappers
            // without it fall back to the ordinary queued path.
            if (_taskWrapper is IPriorityTaskWrapper priority)
                priority.ExecuteFunctionInUiThreadNow("TaskTracker tick", action);
            else
                MarshalToUi(action);
        }
        catch { /* never let the timer surface errors */ }
    }

    /// <summary>
    /// True only when the user is not logged out of the tracker and the mode is Manual, Automatic
    /// or TaskOnly; any other mode value hides the window and stops the timer's refresh work.
    /// </summary>
    public bool IsWindowVisible =>
        !TaskTrackerCaptureGate.IsUserLoggedOutOfTracker(_inMemoryDb) &&
        (_tracker.CurrentMode == TaskTrackerMode.Manual ||
         _tracker.CurrentMode == TaskTrackerMode.Automatic ||
         _tracker.CurrentMode == TaskTrackerMode.TaskOnly);

    /// <summary>
    /// Every mode not listed, including values added to the enum later, is shown as "Disabled".
    /// </summary>
    public string ModeLabel => _tracker.CurrentMode switch
    {
        TaskTrackerMode.Manual => "Manual",
        TaskTrackerMode.Automatic => "Automatic",
        TaskTrackerMode.TaskOnly => "Task Tracker Only",
        _ => "Disabled"
    };

    // Read the running user's name without surfacing inner-getter exceptions — never let
    // a failing entity getter crash the WindowTitle binding.
    private string ResolveRunningUserName()
    {
        try
        {
            var ux = _inMemoryDb?.UserContextAppEntity;
            if (ux == null) return string.Empty;
            // FirstName first, then the user name.
            if (!string.IsNullOrWhiteSpace(ux.FirstName)) return ux.FirstName;
            if (!string.IsNullOrWhiteSpace(ux.UserName)) return ux.UserName;
        }
        catch { /* fall through and return empty */ }
        return string.Empty;
    }

    public string WindowTitle
    {
        get
        {
            var name = ResolveRunningUserName();
            // An empty or null name gives the bare "Task Tracker"; otherwise the resolved first
            // name or user name follows an em dash.
            return string.IsNullOrEmpty(name) ? "Task Tracker" : $"Task Tracker — {name}";
        }
    }

    /// <summary>
    /// Read from the store on every access; any exception from the getter chain gives an empty
    /// string, which also hides the date through ShowShiftDate.
    /// </summary>
    public string ShiftDateDisplay
    {
        get
        {
            try
            {
                return _inMemoryDb?.TimeSummaryAppEntity?.DisplayTimeSheetDateDisplay ?? string.Empty;
            }
            catch { return string.Empty; }
        }
    }

    public bool ShowShiftDate => !string.IsNullOrEmpty(ShiftDateDisplay);

    /// <summary>
    /// Raises only on a real change, and raises ShowShiftDate only when the value flips between
    /// empty and non-empty. For example, "" to "Mon" raises both, while "Mon" to "Tue" raises only
    /// ShiftDateDisplay.
    /// </summary>
    private void RefreshShiftDate()
    {
        var current = ShiftDateDisplay;
        if (current == _lastShiftDateDisplay) return;

        bool wasShown = !string.IsNullOrEmpty(_lastShiftDateDisplay);
        _lastShiftDateDisplay = current;
        OnPropertyChanged(nameof(ShiftDateDisplay));
        if (wasShown != !string.IsNullOrEmpty(current))
            OnPropertyChanged(nameof(ShowShiftDate));
    }

    /// <summary>Figma "Logged in as" bottom-right line.</summary>
    public string RunningUserLabel
    {
        get
        {
            var name = ResolveRunningUserName();
            return string.IsNullOrEmpty(name) ? string.Empty : $"Logged in as {name}";
        }
    }

    #region Search and collections
    /// <summary>
    /// A non-blank search drops any project selection and falls back to the Recent filter, so
    /// clearing the search later shows Recent rather than the earlier project. Clearing to blank
    /// leaves the filter untouched.
    /// </summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            if (_searchText == value) return;
            _searchText = value;
            OnPropertyChanged(nameof(SearchText));
            if (!string.IsNullOrWhiteSpace(value))
            {
                _selectedProjectId = null;
                _sidebarFilter = SidebarFilter.Recent;
                foreach (var p in Projects)
                    p.IsSelected = false;
                OnPropertyChanged(nameof(IsRecentSelected));
                OnPropertyChanged(nameof(IsStarredSelected));
                OnPropertyChanged(nameof(IsProjectsSelected));
                // Refreshes the picker panel because the picked project has just been cleared.
                OnSidebarSelectionChangedForPickers();
            }

            OnPropertyChanged(nameof(VisibleRows));
            OnPropertyChanged(nameof(VisibleRowsHeader));
            OnPropertyChanged(nameof(VisibleProjects));
            OnPropertyChanged(nameof(IsSearching));
            OnPropertyChanged(nameof(ShowNoSearchResults));
            OnPropertyChanged(nameof(NoSearchResultsMessage));
            OnPropertyChanged(nameof(ShowEmptyTasksMessage));
            OnPropertyChanged(nameof(EmptyTasksMessage));
            OnPropertyChanged(nameof(EmptyTasksHint));
            OnPropertyChanged(nameof(ShowIdleEmptyState));
            OnPropertyChanged(nameof(ShowZeroTasksBanner));
        }
    }

    /// <summary>
    /// Matches the trimmed query as a case-insensitive substring of the title or the code; for
    /// example "  ab " matches a code "XAB-1". A blank query matches every row.
    /// </summary>
    private bool MatchesTaskSearch(TaskRowViewModel row)
    {
        if (string.IsNullOrWhiteSpace(_searchText)) return true;
        var query = _searchText.Trim();
        return (row.Title != null && row.Title.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
            || (row.Code != null && row.Code.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
    }

    private bool MatchesProjectSearch(ProjectGroupViewModel g)
    {
        if (string.IsNullOrWhiteSpace(_searchText)) return true;
        var query = _searchText.Trim();
        return g.Name != null && g.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// When no search is active this returns the live Projects collection itself; while searching
    /// it returns a new list on each read, so a change to the search needs VisibleProjects raised
    /// again.
    /// </summary>
    public IEnumerable<ProjectGroupViewModel> VisibleProjects
    {
        get
        {
            if (string.IsNullOrWhiteSpace(_searchText))
                return Projects;

            var filtered = new List<ProjectGroupViewModel>();
            foreach (var g in Projects)
            {
                if (MatchesProjectSearch(g))
                    filtered.Add(g);
            }
            return filtered;
        }
    }
    public ObservableCollection<TaskRowViewModel> Favorites { get; }
    public ObservableCollection<TaskRowViewModel> Recents { get; }
    public ObservableCollection<ProjectGroupViewModel> Projects { get; }

    /// <summary>
    /// Looked up in the cache on every read; a session whose task is no longer cached gives null,
    /// and ActiveWorkLabel then falls through to the activity or project name.
    /// </summary>
    public string ActiveTaskTitle
    {
        get
        {
            var session = CurrentSession;
            if (session?.TaskId == null) return null;
            return FindTask(session.TaskId)?.Title;
        }
    }

    /// <summary>
    /// A set TaskId decides the result alone; if that task is missing from the cache the result is
    /// null, with no fallback to ProjectId.
    /// </summary>
    public string ActiveProjectName
    {
        get
        {
            var session = CurrentSession;
            if (session == null) return null;
            if (!string.IsNullOrEmpty(session.TaskId)) return FindTask(session.TaskId)?.ProjectName;
            if (!string.IsNullOrEmpty(session.ProjectId))
            {
                foreach (var project in _cache.GetProjects())
                {
                    if (project.Id == session.ProjectId) return project.Name;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// With a ProjectId only that project's activities are searched; without one, the first project
    /// holding an activity with that id supplies the name.
    /// </summary>
    public string ActiveActivityName
    {
        get
        {
            var session = CurrentSession;
            if (session == null || string.IsNullOrEmpty(session.ActivityTypeId))
                return null;
            foreach (var project in _cache.GetProjects())
            {
                if (!string.IsNullOrEmpty(session.ProjectId) && project.Id != session.ProjectId)
                    continue;
                if (project.Activities == null) continue;
                foreach (var act in project.Activities)
                {
                    if (act.Id == session.ActivityTypeId)
                        return act.Name;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Task title first, then activity name, then project name, so a project-plus-activity session
    /// is labelled by its activity.
    /// </summary>
    public string ActiveWorkLabel => ActiveTaskTitle ?? ActiveActivityName ?? ActiveProjectName;

    /// <summary>
    /// While paused the clock stops at PausedAtUtc. Example: started 10:00:00 UTC, now 11:30:15, 5
    /// minutes paused gives 01:25:15. TotalHours keeps counting past 24, so 26 hours shows as
    /// 26:00:00, and a negative span, as with a start in the future, shows 00:00:00.
    /// </summary>
    public string ElapsedDisplay
    {
        get
        {
            var session = CurrentSession;
            if (session == null) return "00:00:00";
            var now = session.PausedAtUtc ?? DateTime.UtcNow;
            var elapsed = now - session.StartedUtc - session.TotalPausedDuration;
            if (elapsed.TotalSeconds < 0) elapsed = TimeSpan.Zero;
            return $"{(int)elapsed.TotalHours:D2}:{elapsed.Minutes:D2}:{elapsed.Seconds:D2}";
        }
    }

    // Start time of the open break row for the current user and shift, else of the fixed break.
    public string OnBreakStartDisplay
    {
        get
        {
            // Any exception from the store, the query or the conversions falls through to the "-"
            // placeholder.
            try
            {
                var acts = _inMemoryDb?.DayActivitySummaryModels;
                if (acts != null)
                {
                    var userId = _inMemoryDb.UserContextAppEntity?.UserId;
                    var shiftDay = _inMemoryDb.TimeSummaryAppEntity?.DisplayTimeSheetDate;

                    // Picks the most recently started Break row with no end time on the current
                    // shift date; with no known user id, rows of any user qualify.
                    var openBreak = acts
                        .Where(m => m.TrackerStatus == ActivityComponent.Models.TrackerStatusEnum.Break
                                    && m.EndApplicationDateTimeEntity == null
                                    && m.StartApplicationDateTimeEntity != null
                                    && (!userId.HasValue || m.UserId == userId)
                                    && m.TimeSheetDate == shiftDay)
                        .OrderByDescending(m => m.StartApplicationDateTimeEntity.RunningDateTime)
                        .FirstOrDefault();

                    if (openBreak != null)
                    {
                        // A Local time is converted to UTC, and an Unspecified time is taken as
                        // UTC as it stands, before the result is shown in local 12-hour form. For
                        // example, an Unspecified 14:05 with a local offset of UTC+2 shows as
                        // "04:05 PM".
                        var start = openBreak.StartApplicationDateTimeEntity.RunningDateTime;
                        if (start.Kind == DateTimeKind.Local) start = start.ToUniversalTime();
                        if (start.Kind == DateTimeKind.Unspecified) start = DateTime.SpecifyKind(start, DateTimeKind.Utc);
                        return start.ToLocalTime().ToString("hh:mm tt");
                    }
                }

                // The fallback reads the shift-wide FixedBreakTimings start and not
                // ActiveFixedBreakWindow, which BreakRemainingDisplay uses.
                if (IsOnFixedBreak)
                {
                    var fb = _inMemoryDb?.FixedBreakTimings?.BreakStartTimeInUtc?.RunningDateTime;
                    if (fb.HasValue)
                    {
                        var start = fb.Value;
                        if (start.Kind == DateTimeKind.Local) start = start.ToUniversalTime();
                        if (start.Kind == DateTimeKind.Unspecified) start = DateTime.SpecifyKind(start, DateTimeKind.Utc);
                        return start.ToLocalTime().ToString("hh:mm tt");
                    }
                }
            }
            catch { /* fall through to placeholder */ }
            return "-";
        }
    }

    // Current per-zone window, else shift-wide.
    private InMemoryDatabase.FixedBreakTimings ActiveFixedBreakWindow =>
        _inMemoryDb?.CurrentRunningFixedBreak ?? _inMemoryDb?.FixedBreakTimings;

    /// <summary>
    /// Null when not on a fixed break or when the window has no end; "00:00" once the end has
    /// passed. The end is compared with UtcNow as it stands, with no Kind conversion.
    /// </summary>
    public string BreakRemainingDisplay
    {
        get
        {
            if (!IsOnFixedBreak) return null;
            try
            {
                var end = ActiveFixedBreakWindow?.BreakEndTimeInUtc?.RunningDateTime;
                if (!end.HasValue) return null;

                var remaining = end.Value - DateTime.UtcNow;
                if (remaining.TotalSeconds <= 0) return "00:00";

                // Hours appear only from one hour up: 1h 2m 3s left gives "01:02:03", while 4m 5s
                // gives "04:05".
                return remaining.TotalHours >= 1
                    ? $"{(int)remaining.TotalHours:D2}:{remaining.Minutes:D2}:{remaining.Seconds:D2}"
                    : $"{remaining.Minutes:D2}:{remaining.Seconds:D2}";
            }
            catch { return null; }
        }
    }

    /// <summary>
    /// Null before the shift has started and again once a finish time exists, which also hides it
    /// through ShowStartedAt.
    /// </summary>
    public string StartedAtDisplay
    {
        get
        {
            try
            {
                var summary = _inMemoryDb?.TimeSummaryAppEntity;
                var start = summary?.StartDateTimeEntity?.RunningDateTime;

                if (start == null || summary?.FinishDateTimeEntity?.RunningDateTime != null)
                    return null;

                // A non-UTC value is relabelled as UTC without shifting its clock time, so a Local
                // value is treated as if it were already UTC.
                var utc = start.Value.Kind == DateTimeKind.Utc
                    ? start.Value
                    : DateTime.SpecifyKind(start.Value, DateTimeKind.Utc);
                return utc.ToLocalTime().ToString("hh:mm tt");
            }
            catch { return null; }
        }
    }

    public bool ShowStartedAt => !string.IsNullOrEmpty(StartedAtDisplay);

    /// <summary>
    /// Takes the larger of the stored shift total and the finished-segment tally, then replaces it
    /// with tally plus in-flight segment when the stored total is below the segment. Example:
    /// stored 0, tally 1800 s, running 600 s gives 2400 s, "40m 0s"; stored 3000 s with the same
    /// running segment stays at 3000 s, "50m 0s".
    /// </summary>
    public string WorkedTodayDisplay
    {
        get
        {
            // Resets the tally first after midnight, so yesterday's finished segments drop out of
            // the max below.
            EnsureWorkedTodayCurrent();

            long liveSeconds = 0;
            try
            {
                var worked = _inMemoryDb?.TimeSummaryAppEntity?.WorkingTimeInMilliseconds ?? 0;
                // Milliseconds are truncated to whole seconds, for example 1999 ms becomes 1 s; a
                // missing or zero total leaves 0.
                if (worked > 0) liveSeconds = (long)(worked / 1000.0);
            }
            catch { }

            var displaySeconds = Math.Max(liveSeconds, _completedTodaySeconds);

            // Fold the in-flight segment into "today" only while the stored shift total
            // (WorkingTimeInMilliseconds) hasn't caught up with it, so it is never counted twice.
            var session = CurrentSession;
            if (session != null && session.State != TaskSessionState.Idle)
            {
                var current = session.PausedAtUtc ?? DateTime.UtcNow;
                var elapsed = current - session.StartedUtc - session.TotalPausedDuration;
                if (elapsed.TotalSeconds > 0)
                {
                    long draftSeconds = (long)elapsed.TotalSeconds;
                    if (liveSeconds < draftSeconds) displaySeconds = _completedTodaySeconds + draftSeconds;
                }
            }

            // From one hour up the seconds are dropped: 3725 s shows "1h 2m", 125 s shows "2m 5s",
            // 9 s shows "9s".
            int hours = (int)(displaySeconds / 3600);
            int minutes = (int)(displaySeconds % 3600 / 60);
            int seconds = (int)(displaySeconds % 60);
            if (hours > 0) return $"{hours}h {minutes}m";
            if (minutes > 0) return $"{minutes}m {seconds}s";
            return $"{seconds}s";
        }
    }

    /// <summary>
    /// Called from both the WorkedTodayDisplay getter and OnSessionChanged, so the reset happens on
    /// whichever comes first after the date changes.
    /// </summary>
    private void EnsureWorkedTodayCurrent()
    {
        if (_workedTodayDate != DateTime.Today)
        {
            _workedTodayDate = DateTime.Today;
            _completedTodaySeconds = 0;
        }
    }

    // When the admin disabled tracking server-side, the tracker shows "Idle" until re-enabled.
    public bool IsTrackingDisabledFromSite
    {
        get
        {
            try
            {
                // Only an explicit false disables; a missing config, settings object or flag
                // counts as enabled.
                return _inMemoryDb?.TrackerConfigFromServer?.TrackerSettings?.IsTrackingEnabled == false;
            }
            catch { return false; }
        }
    }

    /// <summary>
    /// Checks run in a fixed order: server-disabled gives Idle, then an active fixed break gives
    /// Break, then no session gives Idle, then the session state decides. A paused session during a
    /// fixed break therefore reads Break.
    /// </summary>
    public string HeaderStateKey
    {
        get
        {
            if (IsTrackingDisabledFromSite) return "Idle";

            // The fixed zone overrides whatever session state is in flight — Break.
            if (IsOnFixedBreak) return "Break";

            var session = CurrentSession;
            if (session == null) return "Idle";

            switch (session.State)
            {
                case TaskSessionState.Running:
                case TaskSessionState.NoTaskRunning:
                    return "Running";
                case TaskSessionState.UserPaused:
                    return "Paused";
                case TaskSessionState.FixedBreakPaused:
                    return "Break";
                default:
                    return "Idle";
            }
        }
    }

    /// <summary>
    /// The server-disabled case gets its own text even though HeaderStateKey reads "Idle" then; the
    /// other keys map one to one.
    /// </summary>
    public string HeaderStatusLabel => IsTrackingDisabledFromSite
        ? "Tracking disabled from site"
        : HeaderStateKey switch
        {
            "Running" => "Working",
            "Paused" => "Paused",
            "Break" => "On break",
            _ => "Idle"
        };
    #endregion

    #region Sidebar navigation (Recent / Starred / Projects)
    /// <summary>
    /// Exactly one of these three is true, because _sidebarFilter always holds one of the three
    /// values.
    /// </summary>
    public bool IsRecentSelected => _sidebarFilter == SidebarFilter.Recent;
    public bool IsStarredSelected => _sidebarFilter == SidebarFilter.Starred;
    public bool IsProjectsSelected => _sidebarFilter == SidebarFilter.Projects;

    public RelayCommand SelectRecentCommand => new RelayCommand(() => SetFilter(SidebarFilter.Recent));
    public RelayCommand SelectStarredCommand => new RelayCommand(() => SetFilter(SidebarFilter.Starred));
    public RelayCommand SelectProjectsCommand => new RelayCommand(() => SetFilter(SidebarFilter.Projects));

    public bool IsProjectsExpanded
    {
        get => _isProjectsExpanded;
        set
        {
            if (_isProjectsExpanded == value) return;
            _isProjectsExpanded = value;
            OnPropertyChanged(nameof(IsProjectsExpanded));
        }
    }

    public RelayCommand ToggleProjectsCommand => new RelayCommand(() => IsProjectsExpanded = !IsProjectsExpanded);

    /// <summary>
    /// changed is worked out from the old values before they are overwritten. An active search is
    /// always cleared and forces a refresh; the filter is assigned first, and because clearing to
    /// null skips the setter's reset, the new filter survives.
    /// </summary>
    private void SetFilter(SidebarFilter filter, string projectId = null)
    {
        bool changed = _sidebarFilter != filter || _selectedProjectId != projectId;
        _sidebarFilter = filter;
        _selectedProjectId = projectId;

        if (!string.IsNullOrEmpty(_searchText))
        {
            SearchText = null;
            changed = true;
        }

        if (!changed) return;

        // Only the group whose Id matches is highlighted, and only under the Projects filter; any
        // other filter clears every highlight.
        foreach (var p in Projects)
            p.IsSelected = filter == SidebarFilter.Projects && p.Id == projectId;

        OnPropertyChanged(nameof(IsRecentSelected));
        OnPropertyChanged(nameof(IsStarredSelected));
        OnPropertyChanged(nameof(IsProjectsSelected));
        OnPropertyChanged(nameof(VisibleRows));
        OnPropertyChanged(nameof(VisibleRowsHeader));
        OnPropertyChanged(nameof(ShowEmptyTasksMessage));
        OnPropertyChanged(nameof(EmptyTasksMessage));
        OnPropertyChanged(nameof(EmptyTasksHint));
        OnSidebarSelectionChangedForPickers();
    }

    private void OnSidebarSelectionChangedForPickers()
    {
        RaisePickerProps();
    }

    /// <summary>
    /// Passed to every ProjectGroupViewModel as its click callback, so picking a group goes through
    /// SetFilter like the sidebar commands.
    /// </summary>
    private void SelectProjectById(string projectId)
    {
        SetFilter(SidebarFilter.Projects, projectId);
    }

    /// <summary>
    /// A search overrides the filter header; a selected project id that is no longer in Projects
    /// falls back to "All Projects".
    /// </summary>
    public string VisibleRowsHeader
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(_searchText))
                return $"Search results for \"{_searchText.Trim()}\"";

            return _sidebarFilter switch
            {
                SidebarFilter.Starred => "Starred Tasks",
                SidebarFilter.Projects => string.IsNullOrEmpty(_selectedProjectId)
                    ? "All Projects"
                    : Projects.FirstOrDefault(p => p.Id == _selectedProjectId) is ProjectGroupViewModel selected
                        ? selected.Name
                        : "All Projects",
                _ => "Recently Timed Tasks"
            };
        }
    }

    /// <summary>
    /// A search looks across all project groups only, not Favorites or Recents; tasks with a null
    /// Id are skipped, and a task id seen in an earlier group is listed once. Without a search the
    /// sidebar filter picks the source. Each read builds a new sequence.
    /// </summary>
    public IEnumerable<TaskRowViewModel> VisibleRows
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(_searchText))
            {
                var seenSearchIds = new HashSet<string>();
                var matches = new List<TaskRowViewModel>();
                foreach (var p in Projects)
                {
                    foreach (var t in p.Tasks)
                    {
                        if (t.Id == null || !seenSearchIds.Add(t.Id)) continue;
                        if (MatchesTaskSearch(t)) matches.Add(t);
                    }
                }
                return PinRunningToTop(matches);
            }

            switch (_sidebarFilter)
            {
                case SidebarFilter.Starred:
                    return PinRunningToTop(Favorites);
                case SidebarFilter.Projects:
                    // With no project selected, the tasks of every group are concatenated as they
                    // are, without removing ids repeated across groups.
                    var projectTasks = new List<TaskRowViewModel>();
                    if (!string.IsNullOrEmpty(_selectedProjectId))
                    {
                        foreach (var p in Projects)
                        {
                            if (p.Id != _selectedProjectId) continue;
                            projectTasks.AddRange(p.Tasks);
                            break;
                        }
                    }
                    else
                    {
                        foreach (var p in Projects)
                            projectTasks.AddRange(p.Tasks);
                    }
                    return PinRunningToTop(projectTasks);
                default:
                    return PinRunningToTop(Recents);
            }
        }
    }

    // The row being tracked right now is always row #1.
    private static IEnumerable<TaskRowViewModel> PinRunningToTop(IEnumerable<TaskRowViewModel> source)
    {
        if (source == null) yield break;

        TaskRowViewModel running = null;
        var rest = new List<TaskRowViewModel>();
        foreach (var row in source)
        {
            if (row != null && row.IsRunning && running == null)
                running = row;
            else
                rest.Add(row);
        }

        if (running != null) yield return running;
        foreach (var row in rest) yield return row;
    }
    #endregion

    #region Active state badges
    /// <summary>
    /// Shown for every non-Idle state, including paused and fixed-break-paused sessions.
    /// </summary>
    public bool ShowActiveTaskCard
    {
        get
        {
            var session = CurrentSession;
            return session != null && session.State != TaskSessionState.Idle;
        }
    }

    // True while the clock really runs; false once the user paused.
    public bool IsTaskActuallyRunning
    {
        get
        {
            var session = CurrentSession;
            return session != null
                && (session.State == TaskSessionState.Running || session.State == TaskSessionState.NoTaskRunning);
        }
    }

    public bool IsTaskActuallyPaused
    {
        get
        {
            var session = CurrentSession;
            return session != null && session.State == TaskSessionState.UserPaused;
        }
    }

    /// <summary>
    /// True for any session with neither a task nor a project, whatever its state, including Idle.
    /// </summary>
    public bool ShowNoTaskBadge
    {
        get
        {
            var session = CurrentSession;
            return session != null && string.IsNullOrEmpty(session.TaskId) && string.IsNullOrEmpty(session.ProjectId);
        }
    }

    // Hide Idle/Paused content while the fixed zone is on; the zone card takes over.
    public bool IsOnFixedBreak
    {
        get
        {
            // Kept defensive: the timer/UI loop must not crash if either source throws.
            try
            {
                // The flag is read by reflection by a literal property name, so it counts only if
                // the concrete store type exposes a bool property with that name; if it doesn't,
                // the result is null and the timing window below decides.
                var flag = _inMemoryDb?.GetType().GetProperty("IsCurrentlyOnFixedBreak")?.GetValue(_inMemoryDb);
                if (flag is bool b && b) return true;
            }
            catch { }

            try
            {
                var fb = _inMemoryDb?.FixedBreakTimings;
                var start = fb?.BreakStartTimeInUtc?.RunningDateTime;
                var end = fb?.BreakEndTimeInUtc?.RunningDateTime;
                // The window is half-open, start inclusive and end exclusive, and both ends are
                // compared with UtcNow as they stand.
                if (start.HasValue && end.HasValue)
                {
                    var now = DateTime.UtcNow;
                    if (now >= start.Value && now < end.Value) return true;
                }
            }
            catch { }

            return false;
        }
    }

    /// <summary>
    /// Also shown while the session itself is paused for a fixed break, even after the store window
    /// has closed.
    /// </summary>
    public bool ShowFixedBreakBanner => IsOnFixedBreak
        || (CurrentSession != null && CurrentSession.State == TaskSessionState.FixedBreakPaused);

    // Hide the Starred tab while it's empty.
    public bool ShowStarredTab => Favorites != null && Favorites.Count > 0;
    /// <summary>
    /// Manual mode shows the idle state with no session and no search; TaskOnly also needs at least
    /// one assigned task; Automatic never shows it.
    /// </summary>
    public bool ShowIdleEmptyState =>
        (_tracker.CurrentMode == TaskTrackerMode.Manual && CurrentSession == null && !IsSearching) ||
        (_tracker.CurrentMode == TaskTrackerMode.TaskOnly && CurrentSession == null && !IsSearching && HasAnyAssignedTasks);

    /// <summary>
    /// The TaskOnly counterpart of ShowIdleEmptyState for the no-tasks case, so the two never show
    /// together.
    /// </summary>
    public bool ShowZeroTasksBanner =>
        _tracker.CurrentMode == TaskTrackerMode.TaskOnly &&
        CurrentSession == null &&
        !IsSearching &&
        !HasAnyAssignedTasks;

    /// <summary>
    /// Returns on the first task found in any project; projects or task lists that are null are
    /// skipped.
    /// </summary>
    private bool HasAnyAssignedTasks
    {
        get
        {
            foreach (var project in _cache.GetProjects())
            {
                if (project?.Tasks == null) continue;
                foreach (var task in project.Tasks)
                    return true;
            }
            return false;
        }
    }

    public bool IsSearching => !string.IsNullOrWhiteSpace(_searchText);

    /// <summary>
    /// Enumerates VisibleRows only as far as the first row, so one match is enough to hide the
    /// message.
    /// </summary>
    public bool ShowNoSearchResults
    {
        get
        {
            if (!IsSearching) return false;
            foreach (var row in VisibleRows) return false;
            return true;
        }
    }

    public string NoSearchResultsMessage =>
        !string.IsNullOrWhiteSpace(_searchText)
            ? $"No tasks found for \"{_searchText.Trim()}\""
            : null;

    /// <summary>
    /// Only shown on the Tasks tab with no search active and an empty VisibleRows; the message and
    /// hint texts follow the sidebar filter.
    /// </summary>
    public bool ShowEmptyTasksMessage
    {
        get
        {
            if (IsSearching) return false;
            if (!IsTasksTabSelected) return false;
            foreach (var row in VisibleRows) return false;
            return true;
        }
    }

    public string EmptyTasksMessage =>
        _sidebarFilter switch
        {
            SidebarFilter.Starred => "No starred tasks yet",
            SidebarFilter.Projects => string.IsNullOrEmpty(_selectedProjectId)
                ? "Pick a project to see its tasks"
                : "This project has no tasks yet",
            _ => "No recently timed tasks"
        };

    public string EmptyTasksHint =>
        _sidebarFilter switch
        {
            SidebarFilter.Starred => "Tap the star on any task row to pin it here.",
            SidebarFilter.Projects => string.IsNullOrEmpty(_selectedProjectId)
                ? "Or use Start on Project to log time without picking a task."
                : "Use Start on Project to log time directly on this project.",
            _ => "Tasks you start tracking will show up here for quick access."
        };

    public bool ShowEndAndBreakButton
    {
        get
        {
            var session = CurrentSession;
            return session != null && (session.State == TaskSessionState.Running || session.State == TaskSessionState.NoTaskRunning);
        }
    }

    /// <summary>
    /// Read from the sync service on each access; the timer re-raises it each second while a
    /// session exists.
    /// </summary>
    public int PendingEventsCount => _batchSync.PendingCount;

    public RelayCommand RefreshCommand { get; }
    public RelayCommand EndAndBreakCommand { get; }
    public RelayCommand TaskOnlyPauseCommand { get; }
    public RelayCommand TaskOnlyResumeCommand { get; }

    /// <summary>
    /// TaskOnly mode only; Pause shows for Running, not NoTaskRunning, and Resume only for a user
    /// pause, not a fixed-break pause.
    /// </summary>
    public bool ShowTaskOnlyPauseButton =>
        _tracker.CurrentMode == TaskTrackerMode.TaskOnly &&
        CurrentSession != null && CurrentSession.State == TaskSessionState.Running;
    public bool ShowTaskOnlyResumeButton =>
        _tracker.CurrentMode == TaskTrackerMode.TaskOnly &&
        CurrentSession != null && CurrentSession.State == TaskSessionState.UserPaused;

    /// <summary>
    /// Requires an explicit true feature flag and is hidden in TaskOnly mode whatever the flag
    /// says.
    /// </summary>
    public bool ShowIdleTimeKpi =>
        _inMemoryDb?.TrackerConfigFromServer?.TrackerFeatures?.ViewBreaksAndIdleTimes == true && !IsTaskOnlyMode;

    // Task-Tracker-Only intentionally hides behavior-tracking metrics (breaks, idle, last-seen).
    public bool ShowBreakTimeKpi => !IsTaskOnlyMode;
    public bool ShowLastSeenKpi => !IsTaskOnlyMode;
    private bool IsTaskOnlyMode => _tracker.CurrentMode == TaskTrackerMode.TaskOnly;

    /// <summary>
    /// The store instance must also implement ITaskTrackerMemory; an explicit cast throws
    /// InvalidCastException otherwise, and nearly every property and handler here reads this.
    /// </summary>
    private TaskSessionAppEntity CurrentSession => ((ITaskTrackerMemory)_inMemoryDb).CurrentTaskSession;
    #endregion

    #region Permission-gated start flags
    // EttUserContext is the synced per-user permission set; without it the defaults stay
    // permissive so a sync gap can't lock the tracker down.
    public bool CanShowActivityTypes => ((ITaskTrackerMemory)_inMemoryDb).EttUserContext?.EnableActivityTypes ?? true;
    public bool RequireTaskDescriptionOnStart => ((ITaskTrackerMemory)_inMemoryDb).EttUserContext?.RequireTaskDescriptionOnStart ?? false;
    /// <summary>
    /// The server flags are phrased as disables, so a true DisableRunWithoutTask gives false here.
    /// </summary>
    public bool CanRunWithoutTask => !(((ITaskTrackerMemory)_inMemoryDb).EttUserContext?.DisableRunWithoutTask ?? false);
    public bool CanRunOnProject => !(((ITaskTrackerMemory)_inMemoryDb).EttUserContext?.DisableRunOnProject ?? false);

    /// <summary>
    /// Both conditions must hold; when the tracker cannot start now, starts go straight to the
    /// service with no description.
    /// </summary>
    private bool ShouldPromptForStartDescription => RequireTaskDescriptionOnStart && _tracker.CanStartNow;
    #endregion

    #region Start description prompt
    // The optional reason text travels with the start request to the tracker service.
    public event EventHandler<StartDescriptionRequestEventArgs> StartDescriptionRequested;

    // Enter/Play on a task row. Without a required description the task starts straight away.
    public void RequestStartTask(string taskId)
    {
        // Empty ids are ignored; the SwitchAsync call is started and not awaited here.
        if (string.IsNullOrEmpty(taskId)) return;

        if (!ShouldPromptForStartDescription)
        {
            _tracker.SwitchAsync(taskId);
            return;
        }

        var task = FindTask(taskId);
        // A task missing from the cache still prompts, with a null display name.
        RaiseStartDescriptionRequest("Task", task?.Title, description => _tracker.SwitchAsync(taskId, description));
    }

    /// <summary>
    /// Blocked entirely when running without a task is disabled. Only the Running state counts as
    /// switching, so NoTaskRunning or paused sessions take the plain start path.
    /// </summary>
    public void RequestStartWithoutTask()
    {
        if (!CanRunWithoutTask) return;

        var session = CurrentSession;
        // Decided before the prompt and captured by the closure, so a state change while the
        // prompt is open does not change which service call is made.
        bool switching = session != null && session.State == TaskSessionState.Running;

        if (!ShouldPromptForStartDescription)
        {
            if (switching) _tracker.SwitchToNoTaskAsync();
            else _tracker.StartWithoutTaskAsync();
            return;
        }

        RaiseStartDescriptionRequest(null, null, description =>
        {
            if (switching) _tracker.SwitchToNoTaskAsync(description);
            else _tracker.StartWithoutTaskAsync(description);
        });
    }

    /// <summary>
    /// True only with no session at all and a finish time already recorded on the day's summary.
    /// </summary>
    public bool IsPlayAStartAfterDayFinish
    {
        get
        {
            if (CurrentSession != null) return false;
            return _inMemoryDb?.TimeSummaryAppEntity?.FinishDateTimeEntity != null;
        }
    }

    /// <summary>
    /// False once the day has a finish time, even with no session; otherwise true for no session or
    /// an Idle one.
    /// </summary>
    public bool IsPlayAFreshStart
    {
        get
        {
            if (_inMemoryDb?.TimeSummaryAppEntity?.FinishDateTimeEntity != null) return false;
            var session = CurrentSession;
            return session == null || session.State == TaskSessionState.Idle;
        }
    }

    public void RequestResumeAfterDayFinish()
    {
        if (!ShouldPromptForStartDescription)
        {
            _tracker.ResumeAfterDayFinishAsync();
            return;
        }

        RaiseStartDescriptionRequest(null, null,
            description => _tracker.ResumeAfterDayFinishAsync(description));
    }

    /// <summary>
    /// An empty project id is ignored. Starting on an activity is allowed even when running on a
    /// bare project is disabled; only the activity-less start is blocked. The prompt label is
    /// "Project" or "Activity" to match.
    /// </summary>
    public void RequestStartProject(string projectId, string activityTypeId, string displayName)
    {
        if (string.IsNullOrEmpty(projectId)) return;
        if (string.IsNullOrEmpty(activityTypeId) && !CanRunOnProject) return;

        if (!ShouldPromptForStartDescription)
        {
            _tracker.StartOnProjectAsync(projectId, activityTypeId);
            return;
        }

        RaiseStartDescriptionRequest(
            string.IsNullOrEmpty(activityTypeId) ? "Project" : "Activity",
            displayName,
            description => _tracker.StartOnProjectAsync(projectId, activityTypeId, description));
    }

    // No subscribers → complete immediately with no reason (never blocks the start).
    private void RaiseStartDescriptionRequest(string targetLabel, string displayName, Action<string> submit)
    {
        // The handler is copied once so the null check and the call see the same delegate. A
        // subscriber must call submit itself, at most once; a subscriber that never calls it means
        // nothing starts.
        var handler = StartDescriptionRequested;
        if (handler == null)
        {
            submit(null);
            return;
        }
        handler(this, new StartDescriptionRequestEventArgs(targetLabel, displayName, submit));
    }
    #endregion

    #region Find helpers
    /// <summary>
    /// Linear scan over the cache, returning the first task with a matching id.
    /// </summary>
    private TaskItemAppEntity FindTask(string taskId)
    {
        if (string.IsNullOrEmpty(taskId)) return null;
        foreach (var project in _cache.GetProjects())
        {
            foreach (var task in project.Tasks)
            {
                if (task.Id == taskId) return task;
            }
        }
        return null;
    }

    // Whenever the cache changes, rebuild the visible collections and pick a
    // default project on the very first non-empty cache load.
    private void RebuildCollections()
    {
        // Every row view model is recreated, so per-row state such as IsRunning starts fresh and
        // is restored by UpdateRunningFlags below; each Clear and Add also raises its own
        // collection event.
        Favorites.Clear();
        foreach (var fav in _cache.GetFavorites())
            Favorites.Add(new TaskRowViewModel(fav, _tracker, _cache, this.RequestStartTask));

        Recents.Clear();
        foreach (var rec in _cache.GetRecent())
            Recents.Add(new TaskRowViewModel(rec, _tracker, _cache, this.RequestStartTask));

        Projects.Clear();
        foreach (var project in _cache.GetProjects())
        {
            var group = new ProjectGroupViewModel(project, this.SelectProjectById);
            foreach (var task in project.Tasks)
            {
                group.Tasks.Add(new TaskRowViewModel(task, _tracker, _cache, this.RequestStartTask));
            }
            // Keeps the selection highlight across rebuilds, since the groups are new instances.
            if (_sidebarFilter == SidebarFilter.Projects && group.Id == _selectedProjectId)
                group.IsSelected = true;
            Projects.Add(group);
        }

        // Runs at most once, on the first rebuild that finds projects while the user is still on
        // the untouched default state, Recent with no project and no search; it then selects the
        // first project.
        if (!_didInitialAutoSelect &&
            Projects.Count > 0 &&
            _sidebarFilter == SidebarFilter.Recent &&
            string.IsNullOrEmpty(_selectedProjectId) &&
            string.IsNullOrEmpty(_searchText))
        {
            _didInitialAutoSelect = true;
            _sidebarFilter = SidebarFilter.Projects;
            _selectedProjectId = Projects[0].Id;
            Projects[0].IsSelected = true;
            OnPropertyChanged(nameof(IsRecentSelected));
            OnPropertyChanged(nameof(IsStarredSelected));
            OnPropertyChanged(nameof(IsProjectsSelected));
            OnPropertyChanged(nameof(VisibleRowsHeader));
            OnSidebarSelectionChangedForPickers();
        }

        // Must run after all three lists are refilled, since it sets flags on the new row
        // instances.
        UpdateRunningFlags();

        OnPropertyChanged(nameof(Favorites));
        OnPropertyChanged(nameof(Recents));
        OnPropertyChanged(nameof(Projects));
        OnPropertyChanged(nameof(VisibleProjects));
        OnPropertyChanged(nameof(VisibleRows));
        OnPropertyChanged(nameof(ShowNoSearchResults));
        OnPropertyChanged(nameof(ShowEmptyTasksMessage));
        OnPropertyChanged(nameof(EmptyTasksMessage));
        OnPropertyChanged(nameof(EmptyTasksHint));
        OnPropertyChanged(nameof(ShowStarredTab));
        // Also rebuilds the activity rows, since the picked project's data may have changed in the
        // cache.
        OnRebuildCollectionsForPickers();
    }

    private void OnRebuildCollectionsForPickers()
    {
        RaisePickerProps();
    }

    /// <summary>
    /// Only a move from any non-Idle state to Idle adds a segment. The segment counts in full if it
    /// ended today in local time: start 09:00, end 10:30, 10 minutes paused adds 4800 s.
    /// </summary>
    private void OnSessionChanged(object sender, TaskSessionChangedEventArgs e)
    {
        // Fold a finished running segment into the in-memory "today" total so the
        // committed part survives even when no day total is available.
        // WorkingTimeInMilliseconds, when present and larger, wins.
        if (e != null && e.PreviousState != TaskSessionState.Idle
                      && e.NewState == TaskSessionState.Idle && e.Session != null)
        {
            EnsureWorkedTodayCurrent();

            var s = e.Session;
            var end = s.EndedUtc ?? DateTime.UtcNow;
            var segment = end - s.StartedUtc - s.TotalPausedDuration;
            if (segment.TotalSeconds > 0 && end.ToLocalTime().Date == DateTime.Today)
                _completedTodaySeconds += (long)segment.TotalSeconds;
        }
        RaiseActiveProps();
    }

    /// <summary>
    /// Mode decides visibility, labels, empty states, the TaskOnly buttons and KPI visibility, so
    /// all of them are raised together.
    /// </summary>
    private void OnModeChanged(object sender, TaskModeChangedEventArgs e)
    {
        OnPropertyChanged(nameof(IsWindowVisible));
        OnPropertyChanged(nameof(ModeLabel));
        OnPropertyChanged(nameof(ShowIdleEmptyState));
        OnPropertyChanged(nameof(ShowZeroTasksBanner));
        OnPropertyChanged(nameof(ShowTaskOnlyPauseButton));
        OnPropertyChanged(nameof(ShowTaskOnlyResumeButton));
        OnPropertyChanged(nameof(IsTaskActuallyRunning));
        OnPropertyChanged(nameof(IsTaskActuallyPaused));
        OnPropertyChanged(nameof(ShowIdleTimeKpi));
        OnPropertyChanged(nameof(ShowBreakTimeKpi));
        OnPropertyChanged(nameof(ShowLastSeenKpi));
    }

    private void OnInMemoryDbPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Refreshed for the user context and config as well as the time summary; RefreshShiftDate
        // raises only if the date text really changed.
        if (e.PropertyName == nameof(IInMemoryDb.TimeSummaryAppEntity) ||
            e.PropertyName == nameof(IInMemoryDb.TrackerConfigFromServer) ||
            e.PropertyName == nameof(IInMemoryDb.UserContextAppEntity))
        {
            RefreshShiftDate();
        }

        if (e.PropertyName == nameof(IInMemoryDb.TrackerConfigFromServer))
            OnPropertyChanged(nameof(ShowIdleTimeKpi));

        // The remaining branches form one chain, so each property name reaches at most one of
        // them.
        if (e.PropertyName == nameof(ITaskTrackerMemory.CurrentTaskSession) ||
            e.PropertyName == "TaskCache")
        {
            RaiseActiveProps();
        }
        else if (e.PropertyName == "IsCurrentlyOnFixedBreak" ||
                 e.PropertyName == nameof(IInMemoryDb.FixedBreakTimings) ||
                 e.PropertyName == nameof(IInMemoryDb.CurrentRunningFixedBreak))
        {
            OnPropertyChanged(nameof(IsOnFixedBreak));
            OnPropertyChanged(nameof(ShowFixedBreakBanner));
            OnPropertyChanged(nameof(HeaderStateKey));
            OnPropertyChanged(nameof(HeaderStatusLabel));
        }
        else if (e.PropertyName == nameof(IInMemoryDb.UserContextAppEntity))
        {
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(RunningUserLabel));
        }
        else if (e.PropertyName == nameof(ITaskTrackerMemory.EttUserContext))
        {
            OnPropertyChanged(nameof(CanAddTask));
            OnPropertyChanged(nameof(CanShowActivityTypes));
            OnPropertyChanged(nameof(HasAnyActivities));
            OnPropertyChanged(nameof(RequireTaskDescriptionOnStart));
            OnPropertyChanged(nameof(CanRunWithoutTask));
            OnPropertyChanged(nameof(CanRunOnProject));
            OnPropertyChanged(nameof(CanStartOnProject));
            OnPropertyChanged(nameof(ShowStartOnProjectButton));
        }
        else if (e.PropertyName == nameof(IInMemoryDb.IsUserLogout))
        {
            // Pair the UI dismiss with stopping the tracker session on logout.
            OnPropertyChanged(nameof(IsWindowVisible));
            // Stopping is triggered only when the flag turns true; a false value only re-raises
            // visibility.
            if (_inMemoryDb.IsUserLogout)
            {
                try { _tracker.StopAsync("UserLogout", TaskPauseReason.UserLogout); }
                catch { }
            }
        }
    }

    private void RaiseActiveProps()
    {
        // Flags are updated before VisibleRows is raised, so PinRunningToTop sees the new running
        // row.
        UpdateRunningFlags();
        OnPropertyChanged(nameof(ActiveTaskTitle));
        OnPropertyChanged(nameof(ActiveProjectName));
        OnPropertyChanged(nameof(ActiveActivityName));
        OnPropertyChanged(nameof(ActiveWorkLabel));
        OnPropertyChanged(nameof(ShowActiveTaskCard));
        OnPropertyChanged(nameof(ShowNoTaskBadge));
        OnPropertyChanged(nameof(IsOnFixedBreak));
        OnPropertyChanged(nameof(ShowFixedBreakBanner));
        OnPropertyChanged(nameof(ShowIdleEmptyState));
        OnPropertyChanged(nameof(ShowZeroTasksBanner));
        OnPropertyChanged(nameof(ShowEndAndBreakButton));
        OnPropertyChanged(nameof(ShowTaskOnlyPauseButton));
        OnPropertyChanged(nameof(ShowTaskOnlyResumeButton));
        OnPropertyChanged(nameof(IsTaskActuallyRunning));
        OnPropertyChanged(nameof(IsTaskActuallyPaused));
        OnPropertyChanged(nameof(ElapsedDisplay));
        OnPropertyChanged(nameof(WorkedTodayDisplay));
        OnPropertyChanged(nameof(StartedAtDisplay));
        OnPropertyChanged(nameof(ShowStartedAt));
        OnPropertyChanged(nameof(PendingEventsCount));
        OnPropertyChanged(nameof(HeaderStateKey));
        OnPropertyChanged(nameof(HeaderStatusLabel));
        OnPropertyChanged(nameof(VisibleRows));
        OnSessionChangedForPickers();
    }

    /// <summary>
    /// Brings the project panel's start/stop label and activity row flags in line with the new
    /// session.
    /// </summary>
    private void OnSessionChangedForPickers()
    {
        OnPropertyChanged(nameof(IsPickerProjectRunning));
        OnPropertyChanged(nameof(IsPickerProjectOnlyRunning));
        OnPropertyChanged(nameof(ProjectActionLabel));
        OnPropertyChanged(nameof(ShowStartOnProjectButton));
        UpdateActivityRowRunningFlags();
    }

    // Flags the running row in every list and marks the project group that holds the
    // live session, with the header state driving its chip.
    private void UpdateRunningFlags()
    {
        // A row counts as running only during an active shift and a Running or NoTaskRunning
        // state, while the project chip is active for any non-Idle state, paused ones included.
        // Example: a paused session on task T in project P gives no running row, but P's group is
        // active with the "Paused" chip.
        var shiftActive = _inMemoryDb.IsThereAnActiveShiftNow();
        var runningTaskId = CurrentSession?.TaskId;
        var activeState = CurrentSession?.State;
        var isTrulyRunning =
            shiftActive && (activeState == TaskSessionState.Running || activeState == TaskSessionState.NoTaskRunning);

        foreach (var r in Favorites)
            r.IsRunning = isTrulyRunning && r.Id == runningTaskId;
        foreach (var r in Recents)
            r.IsRunning = isTrulyRunning && r.Id == runningTaskId;

        var headerStateKey = HeaderStateKey;
        bool anySessionActive = shiftActive && activeState.HasValue && activeState != TaskSessionState.Idle;
        string runningProjectId = CurrentSession?.ProjectId;

        foreach (var project in Projects)
        {
            bool projectRunning = false;
            foreach (var t in project.Tasks)
            {
                t.IsRunning = isTrulyRunning && t.Id == runningTaskId;
                if (anySessionActive && !string.IsNullOrEmpty(runningTaskId) && t.Id == runningTaskId)
                    projectRunning = true;
            }

            // A project-only session marks its group only when no task id is set and the group id
            // equals the session's project id.
            bool projectOnlyRunning = anySessionActive
                && string.IsNullOrEmpty(runningTaskId)
                && !string.IsNullOrEmpty(runningProjectId)
                && project.Id == runningProjectId;

            project.IsActive = projectRunning || projectOnlyRunning;
            // Inactive groups get "None"; active ones reuse HeaderStateKey, so a fixed break shows
            // "Break" on the chip.
            project.ActiveStateKey = project.IsActive ? headerStateKey : "None";
        }
    }
    #endregion

    #region Picker / activity rows
    /// <summary>
    /// Only set under the Projects filter with a selected id, and looked up in the cache rather
    /// than the Projects collection; an id no longer cached gives null and hides the panel.
    /// </summary>
    public ProjectAppEntity PickerSelectedProject
    {
        get
        {
            if (_sidebarFilter != SidebarFilter.Projects || string.IsNullOrEmpty(_selectedProjectId))
                return null;
            foreach (var project in _cache.GetProjects())
            {
                if (project.Id == _selectedProjectId) return project;
            }
            return null;
        }
    }

    /// <summary>Right panel header text — the picked project's name.</summary>
    public string PickerSelectedProjectName => PickerSelectedProject?.Name;

    /// <summary>Right panel activity rows. Each wraps an ActivityTypeAppEntity plus the parent project for scoped start.</summary>
    public ObservableCollection<ActivityTypeRowViewModel> ActivityRows => _activityRows;

    public bool ShowProjectModePanel => PickerSelectedProject != null;

    /// <summary>
    /// "+ Add Task" gate: only users with create rights see it.
    /// </summary>
    public bool CanAddTask
    {
        get
        {
            // Without the permission set everyone may add; otherwise any of the three create
            // rights is enough.
            var ett = ((ITaskTrackerMemory)_inMemoryDb).EttUserContext;
            if (ett == null) return true;
            return ett.CanCreateMy || ett.CanCreateTeam || ett.CanCreateOrg;
        }
    }

    public bool HasAnyActivities
    {
        get
        {
            if (!CanShowActivityTypes) return false;
            var p = PickerSelectedProject;
            return p != null && p.Activities != null && p.Activities.Count > 0;
        }
    }

    /// <summary>
    /// The setter is private; the tab commands and RaisePickerProps are the only paths that change
    /// it.
    /// </summary>
    public bool IsTasksTabSelected
    {
        get => _isTasksTabSelected;
        private set
        {
            if (_isTasksTabSelected == value) return;
            _isTasksTabSelected = value;
            OnPropertyChanged(nameof(IsTasksTabSelected));
            OnPropertyChanged(nameof(ShowTaskItemsControl));
            OnPropertyChanged(nameof(ShowActivityItemsControl));
            OnPropertyChanged(nameof(ShowEmptyTasksMessage));
        }
    }

    public bool IsActivitiesTabSelected
    {
        get => _isActivitiesTabSelected;
        private set
        {
            if (_isActivitiesTabSelected == value) return;
            _isActivitiesTabSelected = value;
            OnPropertyChanged(nameof(IsActivitiesTabSelected));
            OnPropertyChanged(nameof(ShowTaskItemsControl));
            OnPropertyChanged(nameof(ShowActivityItemsControl));
            OnPropertyChanged(nameof(ShowEmptyTasksMessage));
        }
    }

    /// <summary>With no project panel open the generic Tasks list (Recents/Starred/Projects) is visible.</summary>
    public bool ShowTaskItemsControl => !ShowProjectModePanel || IsTasksTabSelected;

    public bool ShowActivityItemsControl => ShowProjectModePanel && IsActivitiesTabSelected;

    /// <summary>
    /// A new command on each read; the Tasks flag is set first, so the two flags never read false
    /// together between the two assignments.
    /// </summary>
    public RelayCommand SelectTasksTabCommand => new RelayCommand(() =>
    {
        IsTasksTabSelected = true;
        IsActivitiesTabSelected = false;
    });

    public RelayCommand SelectActivitiesTabCommand => new RelayCommand(() =>
    {
        // The Activities tab cannot be picked for a project without visible activities.
        if (!HasAnyActivities) return;
        IsActivitiesTabSelected = true;
        IsTasksTabSelected = false;
    });

    /// <summary>
    /// True while a session without a task runs on the picked project.
    /// </summary>
    public bool IsPickerProjectRunning
    {
        // Despite the summary, any non-Idle state counts, paused included, as long as the shift is
        // active, the session has no task and its project is the picked one.
        get
        {
            var session = CurrentSession;
            var project = PickerSelectedProject;
            if (session == null || project == null) return false;
            if (!_inMemoryDb.IsThereAnActiveShiftNow()) return false;
            if (session.State == TaskSessionState.Idle) return false;
            if (!string.IsNullOrEmpty(session.TaskId)) return false;
            return session.ProjectId == project.Id;
        }
    }

    public bool IsPickerProjectOnlyRunning
    {
        get
        {
            if (!IsPickerProjectRunning) return false;
            return string.IsNullOrEmpty(CurrentSession?.ActivityTypeId);
        }
    }

    /// <summary>
    /// Shows Stop only for a bare project session with no activity; an activity session on the same
    /// project still offers Start.
    /// </summary>
    public string ProjectActionLabel => IsPickerProjectOnlyRunning ? "■ Stop" : "▶ Start on Project";

    /// <summary>Project-only start is hidden when the feature flag disables running on a project.</summary>
    public bool CanStartOnProject => PickerSelectedProject != null && CanRunOnProject;
    /// <summary>
    /// Does not require a picked project; CanStartOnProject carries that check.
    /// </summary>
    public bool ShowStartOnProjectButton => !IsPickerProjectOnlyRunning && CanRunOnProject;

    /// <summary>
    /// Toggles: a bare project session on the picked project is stopped, otherwise a project start
    /// is requested; with running on a project disabled, only the stop remains possible.
    /// </summary>
    public RelayCommand StartOnProjectCommand => new RelayCommand(() =>
    {
        var project = PickerSelectedProject;
        if (project == null) return;
        if (!CanRunOnProject && !IsPickerProjectOnlyRunning) return;
        if (IsPickerProjectOnlyRunning) _tracker.StopAsync("StopOnProject", null);
        else RequestStartProject(project.Id, null, project.Name);
    });

    /// <summary>
    /// Rows are recreated for the picked project only; each row's start goes through
    /// RequestStartProject with a "Project · Activity" display name.
    /// </summary>
    private void RebuildActivityRows()
    {
        _activityRows.Clear();

        var p = PickerSelectedProject;
        if (p?.Activities == null) return;
        foreach (var at in p.Activities)
        {
            _activityRows.Add(new ActivityTypeRowViewModel(at, p.Id, p.Name, _tracker,
                (projectId, activityTypeId) => RequestStartProject(projectId, activityTypeId, p.Name + " · " + at.Name)));
        }
    }

    /// <summary>
    /// The tab fields are written directly rather than through the setters, and every dependent
    /// property is raised afterwards in one pass.
    /// </summary>
    private void RaisePickerProps()
    {
        RebuildActivityRows();
        if (!HasAnyActivities && _isActivitiesTabSelected)
        {
            _isActivitiesTabSelected = false;
            _isTasksTabSelected = true;
        }
        OnPropertyChanged(nameof(PickerSelectedProject));
        OnPropertyChanged(nameof(PickerSelectedProjectName));
        OnPropertyChanged(nameof(ShowProjectModePanel));
        OnPropertyChanged(nameof(CanAddTask));
        OnPropertyChanged(nameof(HasAnyActivities));
        OnPropertyChanged(nameof(IsTasksTabSelected));
        OnPropertyChanged(nameof(IsActivitiesTabSelected));
        OnPropertyChanged(nameof(ShowTaskItemsControl));
        OnPropertyChanged(nameof(ShowActivityItemsControl));
        OnPropertyChanged(nameof(CanStartOnProject));
        OnPropertyChanged(nameof(ShowStartOnProjectButton));
        OnPropertyChanged(nameof(IsPickerProjectRunning));
        OnPropertyChanged(nameof(IsPickerProjectOnlyRunning));
        OnPropertyChanged(nameof(ProjectActionLabel));
        UpdateActivityRowRunningFlags();
    }

    /// <summary>
    /// Activity rows match only a taskless Running or NoTaskRunning session during an active shift,
    /// with both project and activity ids equal; paused sessions flag no row.
    /// </summary>
    private void UpdateActivityRowRunningFlags()
    {
        var session = CurrentSession;
        bool shiftActive = _inMemoryDb.IsThereAnActiveShiftNow();
        bool running =
            shiftActive &&
            session != null &&
            (session.State == TaskSessionState.Running || session.State == TaskSessionState.NoTaskRunning) &&
            string.IsNullOrEmpty(session.TaskId);
        var sessionProjectId = session?.ProjectId;
        var sessionActivityTypeId = session?.ActivityTypeId;

        foreach (var row in _activityRows)
            row.IsRunning = running && row.ProjectId == sessionProjectId && row.Id == sessionActivityTypeId;
    }
    #endregion
}
