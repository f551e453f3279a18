/*
 * Dashboard contract over seven pages, each with an observable read-only visibility flag and a
 * matching Show method.
 */
using System.ComponentModel;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    public interface ITaskTrackerDashboardViewModel : INotifyPropertyChanged
    {
        bool IsTasksPageVisible { get; }
        bool IsMyActivityPageVisible { get; }
        bool IsTimePageVisible { get; }
        bool IsHoursPageVisible { get; }
        bool IsBreaksPageVisible { get; }
        bool IsAppsPageVisible { get; }
        bool IsMorePageVisible { get; }
        /// <summary>
        /// Stands apart from the seven page flags and has no Show method of its own.
        /// </summary>
        bool IsAnyOverlayVisible { get; }

        void ShowTasksPage();
        void ShowMyActivityPage();
        void ShowTimePage();
        void ShowHoursPage();
        void ShowBreaksPage();
        void ShowAppsPage();
        void ShowMorePage();
    }
}
