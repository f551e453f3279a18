/*
 * Main task-tracker window contract: header labels, an active-task card, favorites and recents
 * lists, grouped projects, search text, and refresh and break commands. Its lists are
 * ObservableCollection, so additions and removals reach bound views. Unlike the sibling view-model
 * interfaces, it does not extend INotifyPropertyChanged, so this contract does not promise notice
 * of scalar property changes.
 */
using System.Collections.ObjectModel;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    public interface ITaskTrackerViewModel
    {
        // ============================================================
        // WINDOW VISIBILITY
        // ============================================================
        bool IsWindowVisible { get; }

        // ============================================================
        // SEARCH
        // ============================================================
        string SearchText { get; set; }

        // ============================================================
        // HEADER
        // ============================================================
        string ModeLabel { get; }
        string WindowTitle { get; }
        string RunningUserLabel { get; }
        string ShiftDateDisplay { get; }
        bool ShowShiftDate { get; }

        // ============================================================
        // ACTIVE TASK CARD
        // ============================================================
        string ActiveTaskTitle { get; }
        string ActiveProjectName { get; }
        string ActiveActivityName { get; }
        string ElapsedDisplay { get; }
        string BreakRemainingDisplay { get; }
        bool ShowActiveTaskCard { get; }
        /// <summary>
        /// Running and paused are separate flags rather than one state value, so a view can bind
        /// each to its own element.
        /// </summary>
        bool IsTaskActuallyRunning { get; }
        bool IsTaskActuallyPaused { get; }
        bool ShowNoTaskBadge { get; }
        bool ShowFixedBreakBanner { get; }
        bool ShowIdleEmptyState { get; }
        bool ShowEndAndBreakButton { get; }
        bool ShowStarredTab { get; }
        /// <summary>
        /// An integer count rather than a flag, so bindings can show the number itself.
        /// </summary>
        int PendingEventsCount { get; }

        // ============================================================
        // FAVORITES + RECENTS
        // ============================================================
        ObservableCollection<TaskRowViewModel> Favorites { get; }
        /// <summary>
        /// Favorites and Recents share the TaskRowViewModel row type, so one row template can serve
        /// both lists.
        /// </summary>
        ObservableCollection<TaskRowViewModel> Recents { get; }

        // ============================================================
        // PROJECTS
        // ============================================================
        ObservableCollection<ProjectGroupViewModel> Projects { get; }

        // ============================================================
        // COMMANDS
        // ============================================================
        RelayCommand RefreshCommand { get; }
        RelayCommand EndAndBreakCommand { get; }

        // ============================================================
        // UI STATE
        // ============================================================
        bool IsProjectsExpanded { get; }
        /// <summary>
        /// Pairs with the read-only IsProjectsExpanded, so through this contract the view changes
        /// expansion only by running this command.
        /// </summary>
        RelayCommand ToggleProjectsCommand { get; }
    }
}
