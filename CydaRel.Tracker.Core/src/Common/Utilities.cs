using System;
using System.Diagnostics;
using System.Threading;
using Unity;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// Helpers shared by views, view models and services. Errors are written through the
    /// ILoggingManager registered in ApplicationUnityConfig; without one they are only swallowed.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Runs the action and logs, under the given label, any exception it throws instead of
        /// letting it escape to the caller (an event handler or a constructor, mostly).
        /// </summary>
        public static void TryCatch(string message = null, Action action = null)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception exception)
            {
                LogError(message, exception);
            }
        }

        /// <summary>
        /// Returns the function's result, or defaultValue after logging when it throws.
        /// </summary>
        public static T TryCatchFunc<T>(string message, Func<T> func, T defaultValue)
        {
            try
            {
                return func();
            }
            catch (Exception exception)
            {
                LogError(message, exception);
                return defaultValue;
            }
        }

        /// <summary>
        /// Blocking file work belongs off the UI thread. A call from a thread that carries a UI
        /// synchronization context (Avalonia, WPF, Xamarin) is logged with its stack so the
        /// caller can be found; the call itself goes on.
        /// </summary>
        public static void EnsureNotRunningInUiThread()
        {
            var context = SynchronizationContext.Current;
            if (context == null || context.GetType() == typeof(SynchronizationContext))
            {
                return;
            }

            // Writing the warning is blocking IO too: it would land here again and warn again without end.
            if (_isWarningAboutUiThread)
            {
                return;
            }

            try
            {
                _isWarningAboutUiThread = true;
                var loggingManager = ResolveLoggingManager();
                loggingManager?.Warn($"Blocking IO called on the UI thread ({context.GetType().Name}):{Environment.NewLine}{new StackTrace(1, false)}");
            }
            finally
            {
                _isWarningAboutUiThread = false;
            }
        }

        [ThreadStatic]
        private static bool _isWarningAboutUiThread;

        private static void LogError(string message, Exception exception)
        {
            var loggingManager = ResolveLoggingManager();
            if (loggingManager == null)
            {
                Debug.WriteLine($"{message}: {exception}");
                return;
            }
            loggingManager.Error(message ?? exception.Message, exception);
        }

        /// <summary>
        /// Null when no logging manager is registered or it cannot be built, so that logging
        /// never throws out of these helpers.
        /// </summary>
        private static ILoggingManager ResolveLoggingManager()
        {
            try
            {
                var container = ApplicationUnityConfig.UnityContainer;
                return container.IsRegistered<ILoggingManager>() ? container.Resolve<ILoggingManager>() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
