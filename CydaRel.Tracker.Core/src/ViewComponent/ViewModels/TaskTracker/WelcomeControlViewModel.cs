/*
 * Exposes task-tracker state to a welcome screen and wraps the screen's pause, resume, finish and
 * start-without-task actions as commands. The constructor subscribes to change events from the
 * task tracker view model, the task tracker service, the tracking representation view model, the
 * in-memory database and the current user context object. It turns each of those events into
 * PropertyChanged raises for its own properties, which are recomputed on every read and never
 * cached. Most derived properties branch on the service's CurrentMode: TaskOnly drives the "Mode3"
 * members, Manual and Automatic drive break resume options, and Legacy falls back to the tracking
 * representation's commands. All subscriptions are lambdas that are never detached, except the
 * user context handler, which is swapped when the entity is replaced.
 */
using System;
using System.ComponentModel;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker;
using Unity;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    public class WelcomeControlViewModel : IWelcomeControlViewModel, INotifyPropertyChanged
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ITrackerInteractiveViewModel _trackerVm;
        private readonly ITrackingRepresentationViewModel _trackingRepresentationVm;
        private readonly ITaskTrackerDashboardViewModel _dashboardVm;
        private readonly ITaskTrackerViewModel _taskTrackerVm;
        private readonly ITaskTrackerService _taskTrackerService;
        /// <summary>
        /// The user context object that currently has OnUserContextPropertyChanged attached, kept
        /// so SubscribeToUserContext can detach it before attaching to a replacement.
        /// </summary>
        private INotifyPropertyChanged _userContextInpc;

        public event PropertyChangedEventHandler PropertyChanged;

        public WelcomeControlViewModel(IInMemoryDb inMemoryDb, ITrackerInteractiveViewModel trackerVm, ITrackingRepresentationViewModel trackingRepresentationVm, ITaskTrackerDashboardViewModel dashboardVm, ITaskTrackerViewModel taskTrackerVm, ITaskTrackerService taskTrackerService)
        {
            _inMemoryDb = inMemoryDb;
            _trackerVm = trackerVm;
            _trackingRepresentationVm = trackingRepresentationVm;
            _dashboardVm = dashboardVm;
            _taskTrackerVm = taskTrackerVm;
            _taskTrackerService = taskTrackerService;

            PauseCommand = new RelayCommand(OnPause);
            ResumeCommand = new RelayCommand(OnResume);
            GoToCydaRelCommand = new RelayCommand(OnGoToCydaRel);
            BreaksCommand = new RelayCommand(OnShowBreaks);
            TaskSelectionCommand = new RelayCommand(OnTaskSelection);
            Mode3PauseCommand = new RelayCommand(OnMode3Pause);
            Mode3ResumeCommand = new RelayCommand(OnMode3Resume);
            Mode3FinishCommand = new RelayCommand(OnMode3Finish);
            StartWithoutTaskCommand = new RelayCommand(OnStartWithoutTask);

            // Subscription happens only when the injected object implements
            // INotifyPropertyChanged; otherwise the pass-through properties below get no change
            // notifications from this source.
            if (_taskTrackerVm is INotifyPropertyChanged taskTrackerInpc)
            {
                taskTrackerInpc.PropertyChanged += (s, e) =>
                {
                    // Title, project and activity all feed both status strings, so a change to any
                    // of the three re-raises the title and both status texts.
                    if (e.PropertyName == nameof(ITaskTrackerViewModel.ActiveTaskTitle)
                        || e.PropertyName == nameof(ITaskTrackerViewModel.ActiveProjectName)
                        || e.PropertyName == nameof(ITaskTrackerViewModel.ActiveActivityName))
                    {
                        Raise(nameof(ActiveTaskTitle));
                        Raise(nameof(ActiveTaskStatusText));
                        Raise(nameof(Mode3StatusText));
                    }
                    else if (e.PropertyName == nameof(ITaskTrackerViewModel.ElapsedDisplay))
                    {
                        Raise(nameof(ElapsedDisplay));
                    }
                    else if (e.PropertyName == nameof(ITaskTrackerViewModel.ShowActiveTaskCard))
                    {
                        Raise(nameof(ShowActiveTaskCard));
                    }
                    else if (e.PropertyName == nameof(ITaskTrackerViewModel.ShowFixedBreakBanner))
                    {
                        // CanStartWithoutTask and IsMode3FinishVisible both read
                        // ShowFixedBreakBanner, so they must be re-raised with it.
                        Raise(nameof(ShowFixedBreakBanner));
                        Raise(nameof(CanStartWithoutTask));
                        Raise(nameof(IsMode3FinishVisible));
                    }
                    else if (e.PropertyName == nameof(ITaskTrackerViewModel.BreakRemainingDisplay))
                    {
                        Raise(nameof(BreakRemainingDisplay));
                    }
                };
            }

            if (_taskTrackerService != null)
            {
                // A mode or session change can flip nearly every derived property, so both events
                // re-raise the whole set at once rather than tracking which ones changed.
                _taskTrackerService.ModeChanged += (_, __) =>
                {
                    RaiseAllMode3();
                };
                _taskTrackerService.SessionChanged += (_, __) =>
                {
                    RaiseAllMode3();
                };
            }

            if (_trackingRepresentationVm != null)
            {
                _trackingRepresentationVm.PropertyChanged += (s, e) =>
                {
                    // A null or empty PropertyName means all properties changed, so it counts as a
                    // match; "AreResumeOptionsVisible" is compared as a literal string rather than
                    // through nameof.
                    if (string.IsNullOrEmpty(e.PropertyName)
                        || e.PropertyName == "AreResumeOptionsVisible"
                        || e.PropertyName == nameof(ITrackingRepresentationViewModel.EligibleForAutoResume)
                        || e.PropertyName == nameof(ITrackingRepresentationViewModel.AbilityToFinish))
                    {
                        Raise(nameof(AreBreakResumeOptionsVisible));
                        Raise(nameof(CanStartWithoutTask));
                    }
                };
            }

            if (_inMemoryDb is INotifyPropertyChanged dbInpc)
            {
                // The four checks are independent, so one event can raise several groups, and a
                // null or empty name raises every group.
                dbInpc.PropertyChanged += (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(ITaskTrackerMemory.EttUserContext))
                    {
                        Raise(nameof(CanStartWithoutTask));
                    }
                    if (string.IsNullOrEmpty(e.PropertyName)
                        || e.PropertyName == nameof(ITaskTrackerMemory.CurrentTaskSession)
                        || e.PropertyName == nameof(IInMemoryDb.TrackingInProgress)
                        || e.PropertyName == nameof(IInMemoryDb.TimeSummaryAppEntity))
                    {
                        Raise(nameof(IsWorkingNow));
                        Raise(nameof(ActiveTaskStatusText));
                        Raise(nameof(ShowActiveTaskCard));
                    }
                    if (string.IsNullOrEmpty(e.PropertyName)
                        || e.PropertyName == nameof(ITaskTrackerMemory.CurrentTaskSession)
                        || e.PropertyName == nameof(IInMemoryDb.TimeSummaryAppEntity)
                        || e.PropertyName == nameof(IInMemoryDb.TrackerConfigFromServer)
                        || e.PropertyName == nameof(IInMemoryDb.IsCurrentlyOnFixedBreak))
                    {
                        Raise(nameof(IsMode3FinishVisible));
                    }

                    // When the user context entity is replaced, the handler moves to the new
                    // object so later FirstName changes still reach Mode3WelcomeText.
                    if (string.IsNullOrEmpty(e.PropertyName)
                        || e.PropertyName == nameof(IInMemoryDb.UserContextAppEntity))
                    {
                        SubscribeToUserContext();
                        Raise(nameof(Mode3WelcomeText));
                    }
                };
            }

            // Attaches to whatever user context exists at construction; later replacements are
            // picked up by the database handler above.
            SubscribeToUserContext();
        }

        /// <summary>
        /// Compares by reference, so being called again with the same object does nothing and never
        /// double-subscribes. Either side may be null: going from object A to B detaches A and
        /// attaches B; going from B to null detaches B and leaves the field null.
        /// </summary>
        private void SubscribeToUserContext()
        {
            INotifyPropertyChanged current = _inMemoryDb?.UserContextAppEntity;
            if (ReferenceEquals(current, _userContextInpc)) return;

            if (_userContextInpc != null)
            {
                _userContextInpc.PropertyChanged -= OnUserContextPropertyChanged;
            }

            _userContextInpc = current;

            if (_userContextInpc != null)
            {
                _userContextInpc.PropertyChanged += OnUserContextPropertyChanged;
            }
        }

        /// <summary>
        /// Only FirstName, UserId or an all-properties notification re-raise the welcome text,
        /// which reads FirstName.
        /// </summary>
        private void OnUserContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName)
                || e.PropertyName == "FirstName"
                || e.PropertyName == "UserId")
            {
                Raise(nameof(Mode3WelcomeText));
            }
        }

        /// <summary>
        /// Re-raises every mode-dependent property; the plain pass-throughs such as ActiveTaskTitle
        /// are not included and rely on the task tracker view model's own events.
        /// </summary>
        private void RaiseAllMode3()
        {
            Raise(nameof(IsMode3WelcomeVisible));
            Raise(nameof(IsLegacyWelcomeVisible));
            Raise(nameof(IsMode3TaskRunning));
            Raise(nameof(IsMode3TaskPaused));
            Raise(nameof(IsMode3Idle));
            Raise(nameof(Mode3HintText));
            Raise(nameof(Mode3WelcomeText));
            Raise(nameof(Mode3StatusText));
            Raise(nameof(Mode3StartTimeText));
            Raise(nameof(Mode3ShowStartTime));
            Raise(nameof(Mode3DateText));
            Raise(nameof(CanStartWithoutTask));
            Raise(nameof(AreBreakResumeOptionsVisible));
            Raise(nameof(IsMode3FinishVisible));
            Raise(nameof(IsWorkingNow));
        }

        private void Raise(string name)
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// These pass straight through to the task tracker view model, yielding null strings or
        /// false when it is absent.
        /// </summary>
        public string ActiveTaskTitle => _taskTrackerVm?.ActiveTaskTitle;
        public string ElapsedDisplay => _taskTrackerVm?.ElapsedDisplay;
        public bool ShowActiveTaskCard => _taskTrackerVm?.ShowActiveTaskCard ?? false;
        public bool ShowFixedBreakBanner => _taskTrackerVm?.ShowFixedBreakBanner ?? false;
        public string BreakRemainingDisplay => _taskTrackerVm?.BreakRemainingDisplay;

        /// <summary>
        /// Priority is title, then project (with " · " and the activity appended when present),
        /// then activity alone; whitespace-only values count as absent. Example: title blank,
        /// project "Alpha", activity "Design" gives "Working on : Alpha · Design"; all three blank
        /// gives "Running without any task".
        /// </summary>
        public string ActiveTaskStatusText
        {
            get
            {
                var vm = _taskTrackerVm;
                var title = vm?.ActiveTaskTitle;
                if (!string.IsNullOrWhiteSpace(title)) return "Working on : " + title;

                var activityName = vm?.ActiveActivityName;
                var projectName = vm?.ActiveProjectName;
                if (!string.IsNullOrWhiteSpace(projectName))
                {
                    if (!string.IsNullOrWhiteSpace(activityName))
                        return "Working on : " + projectName + " · " + activityName;
                    return "Working on : " + projectName;
                }
                if (!string.IsNullOrWhiteSpace(activityName))
                    return "Working on : " + activityName;

                return "Running without any task";
            }
        }

        /// <summary>
        /// In Manual, Automatic and TaskOnly modes, a finished day means not working, no session
        /// falls back to TrackingInProgress, and a session counts only when Running or
        /// NoTaskRunning. Any other mode, including a null service (mode is then null), uses
        /// TrackingInProgress alone.
        /// </summary>
        public bool IsWorkingNow
        {
            get
            {
                if (_inMemoryDb == null) return false;

                var mode = _taskTrackerService?.CurrentMode;
                if (mode == TaskTrackerMode.Manual || mode == TaskTrackerMode.Automatic || mode == TaskTrackerMode.TaskOnly)
                {
                    if (_inMemoryDb.TimeSummaryAppEntity?.FinishDateTimeEntity != null) return false;

                    // The cast requires a non-null in-memory database to also implement
                    // ITaskTrackerMemory, or it throws; the same cast recurs in the session-based
                    // properties below.
                    var session = ((ITaskTrackerMemory)_inMemoryDb)?.CurrentTaskSession;
                    if (session == null)
                        return _inMemoryDb.TrackingInProgress;

                    return session.State == TaskSessionState.Running
                        || session.State == TaskSessionState.NoTaskRunning;
                }
                return _inMemoryDb.TrackingInProgress;
            }
        }

        public IInMemoryDb InMemoryDb => _inMemoryDb;

        /// <summary>
        /// Constant false, so pause options bound to it never show.
        /// </summary>
        public bool ArePauseOptionVisible => false;

        public RelayCommand PauseCommand { get; }
        public RelayCommand ResumeCommand { get; }
        public RelayCommand GoToCydaRelCommand { get; }
        public RelayCommand BreaksCommand { get; }
        public RelayCommand TaskSelectionCommand { get; }

        /// <summary>
        /// When the server allows picking break reasons and tracking is enabled, this only opens
        /// the break options for the user to choose; otherwise it pauses at once with UserBreak.
        /// </summary>
        private void OnPause()
        {
            if (_trackingRepresentationVm == null) return;

            var hasBreakReasons = _inMemoryDb?.TrackerConfigFromServer?.InteractiveModeSettings?.AbilityToSelectBreakReasons ?? false;
            var isTracking = _inMemoryDb?.IsTrackingEnabled() ?? false;
            var showBreakOptions = hasBreakReasons && isTracking;

            if (showBreakOptions)
            {
                _trackingRepresentationVm.AreBreakOptionsVisible = true;
            }
            else
            {
                // The returned task is not awaited, so the handler returns before the pause
                // finishes.
                _taskTrackerService.PauseAsync(TaskPauseReason.UserBreak);
            }
        }

        private void OnResume()
        {
            // Any non-Legacy mode resumes through the service; Legacy mode, or no service at all,
            // goes to the tracking representation's ResumeCommand, which runs only if its
            // CanExecute allows it.
            if (_taskTrackerService != null && _taskTrackerService.CurrentMode != TaskTrackerMode.Legacy)
            {
                _taskTrackerService.ResumeAsync();
                return;
            }

            if (_trackingRepresentationVm?.ResumeCommand?.CanExecute(null) ?? false)
                _trackingRepresentationVm.ResumeCommand.Execute(null);
        }

        private void OnShowBreaks()
        {
            // Both navigation handlers do nothing when the dashboard view model is absent.
            _dashboardVm?.ShowBreaksPage();
        }

        private void OnTaskSelection()
        {
            _dashboardVm?.ShowTasksPage();
        }

        /// <summary>
        /// A blank site URL does nothing; UseShellExecute lets the shell open the URL in the
        /// default browser, and any failure to launch is swallowed.
        /// </summary>
        private void OnGoToCydaRel()
        {
            try
            {
                var siteUrl = _inMemoryDb?.UserContextAppEntity?.SiteUrl;
                if (string.IsNullOrWhiteSpace(siteUrl)) return;

                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(siteUrl) { UseShellExecute = true });
            }
            catch { }
        }

        public RelayCommand Mode3PauseCommand { get; }
        public RelayCommand Mode3ResumeCommand { get; }
        public RelayCommand Mode3FinishCommand { get; }

        /// <summary>
        /// True only in TaskOnly mode with server settings allowing both pause and finish, no fixed
        /// break by either the database flag or the banner, the day not yet finished, and the
        /// session paused by the user.
        /// </summary>
        public bool IsMode3FinishVisible
        {
            get
            {
                if (_taskTrackerService == null) return false;
                if (_taskTrackerService.CurrentMode != TaskTrackerMode.TaskOnly) return false;

                var mode3 = _inMemoryDb?.TrackerConfigFromServer?.InteractiveModeSettings;
                if (mode3 == null) return false;
                if (!mode3.AbilityToPause || !mode3.AbilityToFinish) return false;

                // The database is non-null here, since the settings read above came through it.
                if (_inMemoryDb.IsCurrentlyOnFixedBreak) return false;
                if (ShowFixedBreakBanner) return false;

                if (_inMemoryDb?.TimeSummaryAppEntity?.FinishDateTimeEntity != null) return false;

                return IsMode3TaskPaused;
            }
        }

        /// <summary>
        /// Repeats the visibility guards, then marks the day finished by stamping
        /// FinishDateTimeEntity with the current UTC time. IsWorkingNow,
        /// AreBreakResumeOptionsVisible and IsMode3FinishVisible all turn false once it is set. The
        /// date-time service is resolved from the Unity container on each call, and any exception
        /// is swallowed.
        /// </summary>
        private void OnMode3Finish()
        {
            try
            {
                if (_taskTrackerService == null) return;
                if (_taskTrackerService.CurrentMode != TaskTrackerMode.TaskOnly) return;
                if (_inMemoryDb?.TimeSummaryAppEntity == null) return;
                if (_inMemoryDb.TimeSummaryAppEntity.FinishDateTimeEntity != null) return;

                var dateTimeService = ApplicationUnityConfig.UnityContainer.Resolve<ConfigComponent.Interfaces.IApplicationDateTimeService>();
                var nowUtc = dateTimeService.GetCurrentUtcDateTime();
                _inMemoryDb.TimeSummaryAppEntity.FinishDateTimeEntity = nowUtc;
            }
            catch { }
        }

        public RelayCommand StartWithoutTaskCommand { get; }

        /// <summary>
        /// Needs a non-Legacy service, run-without-task not disabled for the user, no fixed break
        /// banner and no break resume options. With no session it is allowed; otherwise only Idle
        /// or Running states qualify, so NoTaskRunning, UserPaused and FixedBreak return false.
        /// </summary>
        public bool CanStartWithoutTask
        {
            get
            {
                if (_taskTrackerService == null) return false;
                if (_taskTrackerService.CurrentMode == TaskTrackerMode.Legacy) return false;

                if (((ITaskTrackerMemory)_inMemoryDb)?.EttUserContext?.DisableRunWithoutTask == true) return false;
                if (ShowFixedBreakBanner) return false;
                if (AreBreakResumeOptionsVisible) return false;

                var session = ((ITaskTrackerMemory)_inMemoryDb)?.CurrentTaskSession;
                if (session == null) return true;
                return session.State == TaskSessionState.Idle || session.State == TaskSessionState.Running;
            }
        }

        /// <summary>
        /// Applies only in Manual and Automatic modes before the day is finished, and shows when
        /// the tracking representation reports auto-resume eligibility or the ability to finish.
        /// </summary>
        public bool AreBreakResumeOptionsVisible
        {
            get
            {
                if (_taskTrackerService == null || _trackingRepresentationVm == null) return false;
                var mode = _taskTrackerService.CurrentMode;
                if (mode != TaskTrackerMode.Manual && mode != TaskTrackerMode.Automatic) return false;

                if (_inMemoryDb?.TimeSummaryAppEntity?.FinishDateTimeEntity != null) return false;

                return _trackingRepresentationVm.EligibleForAutoResume
                    || _trackingRepresentationVm.AbilityToFinish;
            }
        }

        public bool IsMode3WelcomeVisible
        {
            get
            {
                // A null service counts as not TaskOnly, so the legacy welcome becomes visible;
                // the two properties are always opposites.
                return _taskTrackerService != null
                    && _taskTrackerService.CurrentMode == TaskTrackerMode.TaskOnly;
            }
        }

        public bool IsLegacyWelcomeVisible
        {
            get { return !IsMode3WelcomeVisible; }
        }

        /// <summary>
        /// NoTaskRunning counts as running here, the same as in IsWorkingNow.
        /// </summary>
        public bool IsMode3TaskRunning
        {
            get
            {
                var session = ((ITaskTrackerMemory)_inMemoryDb)?.CurrentTaskSession;
                if (session == null) return false;
                return session.State == TaskSessionState.Running
                    || session.State == TaskSessionState.NoTaskRunning;
            }
        }

        public bool IsMode3TaskPaused
        {
            get
            {
                var session = ((ITaskTrackerMemory)_inMemoryDb)?.CurrentTaskSession;
                return session != null && session.State == TaskSessionState.UserPaused;
            }
        }

        /// <summary>
        /// True for no session or any state outside the four listed, such as Idle; FixedBreak is
        /// neither running nor paused but still not idle.
        /// </summary>
        public bool IsMode3Idle
        {
            get
            {
                var session = ((ITaskTrackerMemory)_inMemoryDb)?.CurrentTaskSession;
                if (session == null) return true;
                switch (session.State)
                {
                    case TaskSessionState.Running:
                    case TaskSessionState.NoTaskRunning:
                    case TaskSessionState.UserPaused:
                    case TaskSessionState.FixedBreak:
                        return false;
                    default:
                        return true;
                }
            }
        }

        public string Mode3HintText
        {
            get
            {
                // Running is checked before paused, and everything else falls to the pick-a-task
                // hint.
                if (IsMode3TaskRunning) return "Click on the pause button  to take break";
                if (IsMode3TaskPaused) return "Click on the play button  to resume";
                return "Pick a task to start tracking";
            }
        }

        public string Mode3WelcomeText
        {
            get
            {
                // A null first name becomes empty, so each of the three messages below has an
                // unnamed form for a blank name and a "name, message" form otherwise.
                var firstName = _inMemoryDb?.UserContextAppEntity?.FirstName ?? string.Empty;

                if (IsMode3TaskRunning)
                {
                    return string.IsNullOrWhiteSpace(firstName)
                        ? "Keep up the good work!"
                        : $"{firstName}, Keep up the good work!";
                }
                if (IsMode3TaskPaused)
                {
                    return string.IsNullOrWhiteSpace(firstName)
                        ? "Take a quick break!"
                        : $"{firstName}, Take a quick break!";
                }

                return string.IsNullOrWhiteSpace(firstName)
                    ? "Pick a task to begin."
                    : $"{firstName}, pick a task to begin.";
            }
        }

        public string Mode3StatusText
        {
            get
            {
                var title = _taskTrackerVm?.ActiveTaskTitle;
                var project = _taskTrackerVm?.ActiveProjectName;
                var activity = _taskTrackerVm?.ActiveActivityName;
                // Uses the same priority as ActiveTaskStatusText but yields null when nothing is
                // set. Example: running with title and project blank and activity "Review" gives
                // "Working : Review"; paused with all blank gives "Paused without any task";
                // FixedBreak or Idle gives "Not Started".
                var picked = !string.IsNullOrWhiteSpace(title)
                    ? title
                    : !string.IsNullOrWhiteSpace(project)
                        ? (string.IsNullOrWhiteSpace(activity) ? project : project + " · " + activity)
                        : (string.IsNullOrWhiteSpace(activity) ? null : activity);

                if (IsMode3TaskRunning)
                {
                    return string.IsNullOrWhiteSpace(picked)
                        ? "Running without any task"
                        : "Working : " + picked;
                }
                if (IsMode3TaskPaused)
                {
                    return string.IsNullOrWhiteSpace(picked)
                        ? "Paused without any task"
                        : "Paused : " + picked;
                }
                return "Not Started";
            }
        }

        /// <summary>
        /// The start time shows only for a running or user-paused session, even though
        /// Mode3StartTimeText returns text for any session.
        /// </summary>
        public bool Mode3ShowStartTime => IsMode3TaskRunning || IsMode3TaskPaused;

        /// <summary>
        /// Uses local time and the current culture's month and day names; it refreshes only when
        /// RaiseAllMode3 runs, not as the clock advances.
        /// </summary>
        public string Mode3DateText
        {
            get
            {
                try
                {
                    return DateTime.Now.ToString("dd-MMM-yyyy (dddd)");
                }
                catch { return string.Empty; }
            }
        }

        public string Mode3StartTimeText
        {
            get
            {
                var session = ((ITaskTrackerMemory)_inMemoryDb)?.CurrentTaskSession;
                if (session == null) return string.Empty;

                try
                {
                    // StartedUtc is converted to local time and shown in 12-hour form with an
                    // AM/PM designator.
                    return "Start Time : " + session.StartedUtc.ToLocalTime().ToString("hh:mm tt");
                }
                catch { return string.Empty; }
            }
        }

        /// <summary>
        /// Unlike OnPause, this always pauses directly with UserBreak and never opens break
        /// options; since the task is not awaited, the catch sees only exceptions thrown before
        /// PauseAsync returns.
        /// </summary>
        private void OnMode3Pause()
        {
            try
            {
                if (_taskTrackerService != null)
                    _taskTrackerService.PauseAsync(TaskPauseReason.UserBreak);
            }
            catch { }
        }

        /// <summary>
        /// The concrete view model's flags take priority in order: after a finished day it requests
        /// a resume-after-finish, on a fresh start it starts without a task, and only otherwise
        /// does the service resume. A task tracker view model of another type goes straight to the
        /// service.
        /// </summary>
        private void OnMode3Resume()
        {
            try
            {
                if (_taskTrackerService == null) return;
                if (_taskTrackerVm is TaskTrackerViewModel concreteVm && concreteVm.IsPlayAStartAfterDayFinish)
                {
                    concreteVm.RequestResumeAfterDayFinish();
                    return;
                }
                if (_taskTrackerVm is TaskTrackerViewModel concreteVm2 && concreteVm2.IsPlayAFreshStart)
                {
                    concreteVm2.RequestStartWithoutTask();
                    return;
                }
                _taskTrackerService.ResumeAsync();
            }
            catch { }
        }

        /// <summary>
        /// Works only through the concrete TaskTrackerViewModel; with any other implementation the
        /// command does nothing.
        /// </summary>
        private void OnStartWithoutTask()
        {
            try
            {
                if (_taskTrackerService == null) return;
                if (_taskTrackerVm is TaskTrackerViewModel concreteVm)
                {
                    concreteVm.RequestStartWithoutTask();
                }
            }
            catch { }
        }
    }
}
