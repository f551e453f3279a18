using System;
using System.Collections.ObjectModel;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    /// <summary>
    /// One project in the sidebar with its task rows. SelectCommand hands the project's Id to the
    /// owner's select callback; IsActive and ActiveStateKey mark the project of the running session.
    /// </summary>
    public class ProjectGroupViewModel : ViewModelBase
    {
        private readonly ProjectAppEntity _project;
        private bool _isSelected;
        private bool _isActive;
        private string _activeStateKey = "None";

        public ProjectGroupViewModel(ProjectAppEntity project, Action<string> select)
        {
            _project = project ?? throw new ArgumentNullException(nameof(project));
            SelectCommand = new RelayCommand(() => select?.Invoke(Id));
        }

        public string Id => _project.Id;

        public string Name => _project.Name;

        public ObservableCollection<TaskRowViewModel> Tasks { get; } = new ObservableCollection<TaskRowViewModel>();

        public RelayCommand SelectCommand { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                {
                    return;
                }

                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// The header state of the running session ("Paused", "Break", ...) while the project is
        /// active, "None" otherwise.
        /// </summary>
        public string ActiveStateKey
        {
            get => _activeStateKey;
            set
            {
                if (_activeStateKey == value)
                {
                    return;
                }

                _activeStateKey = value;
                OnPropertyChanged(nameof(ActiveStateKey));
            }
        }
    }
}
