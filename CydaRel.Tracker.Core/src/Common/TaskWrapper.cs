using System;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.Common.Interfaces;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// Runs work off the caller's thread, or on the UI thread: the synchronization context of the
    /// thread that created the wrapper (the host creates it on its UI thread). Without one, UI work
    /// runs on the calling thread. Failures are logged with the description and never rethrown.
    /// </summary>
    public class TaskWrapper : IPriorityTaskWrapper
    {
        private readonly ILoggingManager _loggingManager;
        private readonly SynchronizationContext _uiContext;

        public TaskWrapper(ILoggingManager loggingManager)
        {
            _loggingManager = loggingManager;
            _uiContext = SynchronizationContext.Current;
        }

        public void ExecuteAsyncFunctionInNewThread(string description, Func<Task> action)
        {
            Task.Run(async () =>
            {
                try
                {
                    await action().ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    _loggingManager.Error(description, exception);
                }
            });
        }

        public void ExecuteFunctionInNewThread(string description, Action action)
        {
            Task.Run(() => Utilities.TryCatch(description, action));
        }

        public void ExecuteFunctionInUiThread(string description, Action action)
        {
            if (_uiContext == null)
            {
                Utilities.TryCatch(description, action);
                return;
            }
            _uiContext.Post(_ => Utilities.TryCatch(description, action), null);
        }

        public Task<T> ExecuteFunctionInUiThreadFunc<T>(string description, Func<T> func)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            ExecuteFunctionInUiThread(description, () =>
            {
                try
                {
                    completion.SetResult(func());
                }
                catch (Exception exception)
                {
                    completion.SetException(exception);
                }
            });
            return completion.Task;
        }

        /// <summary>
        /// Runs the action on the UI thread and returns once it has run.
        /// </summary>
        public void ExecuteFunctionInUiThreadNow(string description, Action action)
        {
            if (_uiContext == null || SynchronizationContext.Current == _uiContext)
            {
                Utilities.TryCatch(description, action);
                return;
            }
            _uiContext.Send(_ => Utilities.TryCatch(description, action), null);
        }
    }
}
