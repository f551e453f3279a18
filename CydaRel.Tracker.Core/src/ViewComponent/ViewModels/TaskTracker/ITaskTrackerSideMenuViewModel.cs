/*
 * Side-menu contract exposing welcome and version text, the in-memory database, pause and resume
 * commands, navigation and loading handlers, and an exit event. Implementations notify bindings of
 * changes through INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    public interface ITaskTrackerSideMenuViewModel : INotifyPropertyChanged
    {
        string WelcomeFirstName { get; }
        string TrackerVersion { get; }
        IInMemoryDb InMemoryDb { get; }

        bool ViewLevel1ActivityData { get; }

        RelayCommand GoToCydaRelCommand { get; }

        ITrackerInteractiveViewModel TrackerInteractiveVm { get; }

        RelayCommand PauseCommand { get; }

        RelayCommand ResumeCommand { get; }

        /// <summary>
        /// Unlike the other properties, the two menu-visibility flags are settable, so a view can
        /// open or close these menus directly.
        /// </summary>
        bool IsHelpMenuVisible { get; set; }

        bool IsLogoutMenuVisible { get; set; }

        void TimerSelectedCommandHandler();
        void DashboardSelectedCommandHandler();
        void NavigateToMyDashboard();
        void EditTimeSelectedCommandHandler();
        void NavigateToEditTime();
        void LoadActivityDetails();
        void LoadSummaryDetails();
        void LoadAppSummary();
        void LoadWorkingHours();
        void BreakSelectedCommandHandler();
        void LoadMoreOptions();

        event EventHandler ExitClicked;

        /// <summary>
        /// Paired with ExitClicked and public, so code outside the implementing class can trigger
        /// the event, which C# otherwise allows only inside that class.
        /// </summary>
        void RaiseExitClicked();
    }
}
