using System;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events
{
    public class TaskModeChangedEventArgs : EventArgs
    {
        public TaskModeChangedEventArgs(TaskTrackerMode previousMode, TaskTrackerMode newMode)
        {
            PreviousMode = previousMode;
            NewMode = newMode;
        }

        public TaskTrackerMode PreviousMode { get; }

        public TaskTrackerMode NewMode { get; }
    }
}
