using System;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events
{
    public class TaskSessionChangedEventArgs : EventArgs
    {
        public TaskSessionChangedEventArgs(TaskSessionAppEntity session, TaskSessionState previousState, TaskSessionState newState)
        {
            Session = session;
            PreviousState = previousState;
            NewState = newState;
        }

        public TaskSessionAppEntity Session { get; }

        public TaskSessionState PreviousState { get; }

        public TaskSessionState NewState { get; }
    }
}
