using System;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    /// <summary>
    /// One task row. StartCommand asks the owner to start the task (the owner may first prompt
    /// for a description); without an owner callback it switches the tracker to the task.
    /// </summary>
    public class TaskRowViewModel : ViewModelBase
    {
        private readonly TaskItemAppEntity _task;
        private readonly ITaskTrackerService _tracker;
        private bool _isRunning;

        public TaskRowViewModel(TaskItemAppEntity task, ITaskTrackerService tracker, ITaskCacheService cache, Action<string> requestStart)
        {
            _task = task ?? throw new ArgumentNullException(nameof(task));
            _tracker = tracker;
            StartCommand = requestStart != null
                ? new RelayCommand(() => requestStart(Id))
                : new RelayCommand(() => _tracker.SwitchAsync(Id));
        }

        public string Id => _task.Id;

        public string Title => _task.Title;

        public string Code => _task.Code;

        public bool IsRunning
        {
            get => _isRunning;
            set
            {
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
