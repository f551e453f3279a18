/*
 * Wraps one activity type as a row for a project, exposing the activity's Id and Name, the project
 * it belongs to, and an IsRunning flag that raises a change notification. Its start command either
 * passes the project and activity ids to a supplied callback or asks the tracker service to start
 * the activity on the project.
 */
using System;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    using System;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ViewComponent.Common;

public class ActivityTypeRowViewModel : ViewModelBase
    {
        private readonly ITaskTrackerService _tracker;
        private readonly ActivityTypeAppEntity _activity;
        private bool _isRunning;

        public ActivityTypeRowViewModel(ActivityTypeAppEntity activity, string projectId, string projectName, ITaskTrackerService tracker,
            Action<string, string> onStartRequested = null)
        {
            // Only the activity is null-checked, because Id, Name and both command paths read
            // through it; the tracker may be null when a callback is supplied, since that path
            // never calls it.
            _activity = activity ?? throw new ArgumentNullException(nameof(activity));
            _tracker = tracker;
            ProjectId = projectId;
            ProjectName = projectName;

            // With a callback, the command passes it (ProjectId, activity Id) and the tracker is
            // not called; without one, it starts the activity through the tracker.
            StartCommand = onStartRequested != null
                ? new RelayCommand(() => onStartRequested(ProjectId, _activity.Id))
                : new RelayCommand(() => _tracker.StartOnProjectAsync(ProjectId, _activity.Id));
        }

        public string Id => _activity.Id;

        public string Name => _activity.Name;

        public string ProjectId { get; }
        public string ProjectName { get; }

        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                // Assigning the current value returns early, so bound views get no redundant
                // PropertyChanged.
                if (_isRunning == value)
                {
                    return;
                }

                _isRunning = value;
                OnPropertyChanged(nameof(IsRunning));
            }
        }

        public RelayCommand StartCommand { get; }
    }

}
