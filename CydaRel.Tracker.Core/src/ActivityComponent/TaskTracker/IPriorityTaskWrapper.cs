using System;
using CydaRel.Tracker.Core.Common.Interfaces;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    /// <summary>
    /// A task wrapper that can put work at the head of the UI thread's queue.
    /// </summary>
    public interface IPriorityTaskWrapper : ITaskWrapper
    {
        void ExecuteFunctionInUiThreadNow(string description, Action action);
    }
}
