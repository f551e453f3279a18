using CydaRel.Tracker.Core.ActivityComponent;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Interfaces;
using CydaRel.Tracker.Core.ApplicationCommands;
using CydaRel.Tracker.Core.ApplicationCommands.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.DatabaseComponent;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Formatters;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace CydaRel.Tracker.Core
{
    /// <summary>
    /// The one Unity container of the application. Hosts register their components into it at
    /// start-up, and every part resolves its services and view models from it.
    /// </summary>
    public static class ApplicationUnityConfig
    {
        public static IUnityContainer UnityContainer { get; } = new UnityContainer();

        /// <summary>
        /// Registers, one instance each, the core's services that talk to the tracker server and
        /// what they stand on. The host registers ILoggingManager and IApiLogger, and may register
        /// its own IApiWrapper afterwards. Resolving IServerService once at start hooks sign-in.
        /// </summary>
        public static void RegisterServerComponents()
        {
            var container = UnityContainer;
            container.RegisterSingleton<IConfigManager, ConfigManager>();
            container.RegisterSingleton<InMemoryDb>();
            container.RegisterType<IInMemoryDb, InMemoryDb>();
            container.RegisterType<ITaskTrackerMemory, InMemoryDb>();
            container.RegisterSingleton<ILocalDatabaseService, LocalDatabaseService>();
            container.RegisterSingleton<IApiRateLimiter, ApiRateLimiter>();
            container.RegisterSingleton<ApiWrapper>();
            // ApiWrapper tells it whether the server could be reached.
            container.RegisterSingleton<IInternetViewModel, InternetViewModel>();
            container.RegisterType<IApiWrapper, ApiWrapper>();
            container.RegisterSingleton<INetworkCheckingService, NetworkCheckingService>();
            container.RegisterSingleton<TaskWrapper>();
            container.RegisterType<ITaskWrapper, TaskWrapper>();
            container.RegisterType<IPriorityTaskWrapper, TaskWrapper>();
            container.RegisterSingleton<IUserService, UserService>();
            container.RegisterSingleton<IApplicationDateTimeService, ApplicationDateTimeService>();
            container.RegisterSingleton<IDateCalendarService, DateCalendarService>();
            container.RegisterSingleton<IDynamicConfigurationService, DynamicConfigurationService>();
            container.RegisterSingleton<IDigitalOceanSpacesTokenMaintenanceService, DigitalOceanSpacesTokenMaintenanceService>();
            container.RegisterSingleton<ISyncBehaviourRuleViolatedApplications, SyncBehaviourRuleViolatedApplications>();
            container.RegisterSingleton<DayActivitySummaryService>();
            container.RegisterType<IDayActivitySummaryService, DayActivitySummaryService>();
            container.RegisterType<IActivityController, DayActivitySummaryService>();
            container.RegisterSingleton<ITaskEventBatchSyncService, TaskEventBatchSyncService>();
            container.RegisterSingleton<ITaskCacheService, TaskCacheService>();
            container.RegisterSingleton<ITaskPrefetchService, TaskPrefetchService>();
            container.RegisterSingleton<ITimeSummaryCalculationEngine, TimeSummaryCalculationEngine>();
            container.RegisterSingleton<ITaskTrackerService, TaskTrackerService>();
            container.RegisterSingleton<IStatusCounterProvider, StatusCounterProvider>();
            container.RegisterSingleton<IServerService, ServerService>();
            container.RegisterSingleton<IEttTimerHubClient, EttTimerHubClient>();
            container.RegisterSingleton<ISilentModeHelper, SilentModeHelper>();
            container.RegisterSingleton<IInactivityWarningViewModel, InactivityWarningViewModel>();
            foreach (var queue in new[] { CydaRelCommandManager.ServerQueue, CydaRelCommandManager.MainQueue })
            {
                container.RegisterSingleton<ICydaRelCommandManager, CydaRelCommandManager>(queue,
                    new InjectionMethod(nameof(ICydaRelCommandManager.Initialize), queue, false));
            }
        }

        /// <summary>
        /// Registers, one instance each, the converters the views look up by name and the view
        /// models the views of every UI resolve. The host registers its own views afterwards.
        /// </summary>
        public static void RegisterViewComponents()
        {
            var container = UnityContainer;
            foreach (var converter in new[]
                     {
                         typeof(CydaRelSyncTimeFormatter), typeof(TrackerSyncPeriodFormatter), typeof(SummaryApplicationDateTimeEntityFormatter),
                         typeof(SummaryMillisecondsFormatter), typeof(TimeTillNowTickerConverter), typeof(CurrentServerTimeDisplayConverter),
                         typeof(TimeSecondsDisplayFormatter), typeof(TimeDurationFormatter)
                     })
            {
                container.RegisterSingleton(typeof(ICoreValueConverter), converter, converter.Name);
            }

            container.RegisterSingleton<ITrackerInteractiveViewModel, TrackerInteractiveViewModel>();
            container.RegisterSingleton<ITrackingRepresentationViewModel, TrackingRepresentationViewModel>();
            container.RegisterSingleton<ILoginViewModel, LoginViewModel>();
            container.RegisterSingleton<IForgotPasswordViewModel, ForgotPasswordViewModel>();
            container.RegisterSingleton<IHalfIdleTimeViewModel, HalfIdleTimeViewModel>();
            container.RegisterSingleton<IIdleTimeConfirmationViewModel, IdleTimeConfirmationViewModel>();
            container.RegisterSingleton<ITrackerUsageViewModel, TrackerUsageViewModel>();
            container.RegisterSingleton<ICydaRelSyncViewModel, CydaRelSyncViewModel>();
            container.RegisterSingleton<IWorkingHoursViewModel, WorkingHoursViewModel>();
            container.RegisterSingleton<IUserBreaksViewModel, UserBreaksViewModel>();
            container.RegisterSingleton<IDayActivitySummaryViewModel, DayActivitySummaryViewModel>();
            container.RegisterSingleton<IAppSummaryViewModel, AppSummaryViewModel>();
            container.RegisterSingleton<ITimeEventsViewModel, TimeEventsViewModel>();
            container.RegisterSingleton<IMyActivityViewModel, MyActivityViewModel>();
            container.RegisterSingleton<IWorkTimeMatrixActionViewModel, WorkTimeMatrixActionViewModel>();
            container.RegisterSingleton<IPlayStoreViewModel, PlayStoreViewModel>();
            container.RegisterSingleton<IUserNotificationViewModel, UserNotificationViewModel>();
        }
    }
}
