using System;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    public interface ITaskTrackerService
    {
        TaskTrackerMode CurrentMode { get; }

        bool CanStartNow { get; }

        event EventHandler<TaskSessionChangedEventArgs> SessionChanged;

        event EventHandler<TaskModeChangedEventArgs> ModeChanged;

        Task StartAsync(string taskId);

        Task StartAsync(string taskId, string description);

        Task StartOnProjectAsync(string projectId, string activityTypeId, string description = null);

        Task StartWithoutTaskAsync(string description = null);

        Task StopAsync(string reason, TaskPauseReason? eventReason = null);

        Task PauseAsync(TaskPauseReason reason);

        Task ResumeAsync();

        Task ResumeAfterDayFinishAsync(string description = null);

        Task SwitchAsync(string taskId, string description = null);

        Task SwitchToNoTaskAsync(string description = null);

        Task EndTaskAndStartBreakAsync();
    }
}
