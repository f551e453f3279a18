/*
 * Maps view and view-model interfaces to their Avalonia and core implementations in a Unity
 * container, so other code can resolve an interface and get a concrete object. The two static
 * methods only add registrations and resolve nothing, so they can run in either order, but both
 * must run on a container before anything resolves these interfaces from it. No lifetime manager
 * is given, which in Unity means a new instance on every Resolve. Some registered controls resolve
 * their own view models from ApplicationUnityConfig.UnityContainer, so the container passed here
 * has to be that one.
 */
using Avalonia;
using Avalonia.Controls;
using CydaRel.Tracker.Avalonia.ViewComponent;
using CydaRel.Tracker.Avalonia.ViewComponent.Views;
using CydaRel.Tracker.Core.Services;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;

namespace CydaRel.Tracker.Avalonia
{
    /// <summary>
    /// Holds no state; it only groups the two registration methods, which work on whatever
    /// container the caller passes in.
    /// </summary>
    public class ApplicationViewComponentBootstrap
    {
        /// <summary>
        /// Registers the UI side: windows, views, list-item controls and helpers such as the
        /// application controller and screenshot handler. Each call is a plain default mapping, so
        /// registering the same interface twice would leave the later mapping in effect.
        /// </summary>
        public static void RegisterAppComponents(IUnityContainer container)
        {
            container.RegisterType<ILoginWindow, LoginWindow>();
            container.RegisterType<IApplicationController, ApplicationController>();
            container.RegisterType<IScreenshotHandler, ScreenshotHandler>();
            container.RegisterType<IAppSettingView, AppSettingView>();
            container.RegisterType<IActivityView, ActivityView>();
            container.RegisterType<ILoadingView, LoadingView>();
            container.RegisterType<IApplicationHome, ApplicationHome>();
            container.RegisterType<INoInternetView, NoInternetView>();
            container.RegisterType<IForceUpdateView, ForceUpdateView>();
            container.RegisterType<ISplashScreenView, SplashScreenView>();
            container.RegisterType<IMyActivityView, MyActivityView>();
            container.RegisterType<IUpcommingMeetingControl, UpcommingMeetingControl>();
            container.RegisterType<IUpcommingCalendarEventControl, UpcommingCalendarEventControl>();
            container.RegisterType<IMeetingListItemControl, MeetingListItemControl>();
            container.RegisterType<IUpcomingCalendarEventListItemControl, UpcomingCalendarEventListItemControl>();
            
            container.RegisterType<IGettingStartedView, GettingStartedView>();

            container.RegisterType<IBrowserLoginWindow, BrowserLoginWindow>();
            container.RegisterType<IApplyTemplateWindow, ApplyTemplateWindow>();
            container.RegisterType<ISwapShiftWindow, SwapShiftWindow>();

            container.RegisterType<IActivityListItemControl, ActivityListItemControl>();
            container.RegisterType<ISettingView, SettingView>();
            container.RegisterType<ITrackingView, TrackingView>();
            container.RegisterType<IDebugView, DebugView>();
            container.RegisterType<IMessageBox, MessageBox>();
            container.RegisterType<IConfirmation, Confirmation>();
            container.RegisterType<IConfirmationSwitch, ConfirmationSwitch>();
            // Lets the container build WorkingHoursSettingsControl, whose constructor then
            // resolves IWorkingHoursViewModel itself, so that view model must also be registered
            // before this control is resolved.
            container.RegisterType<IWorkingHoursSettingsControl, WorkingHoursSettingsControl>();

            container.RegisterType<IYesterdayActivityView, YesterdayActivityView>();
            container.RegisterType<ITasksListView, TasksListView>();
            container.RegisterType<IHomeHeaderView, HomeHeaderView>();
            container.RegisterType<IMainWindowView, MainWindowView>();
            container.RegisterType<IChangePasswordView, ChangePasswordView>();
            container.RegisterType<ITemplateWindowView, TemplateWindowView>();
        }

        /// <summary>
        /// Registers the view models the views bind to; no view is tied to its view model here, and
        /// the pairing is made elsewhere, as in the working hours control, which resolves its own
        /// DataContext.
        /// </summary>
        public static void RegisterViewModels(IUnityContainer container)
        {
            container.RegisterType<ILoginWindowViewModel, LoginWindowViewModel>();
            container.RegisterType<IActivityListItemViewModel, ActivityListItemViewModel>();
            container.RegisterType<ITemplateWindowViewModel, TemplateWindowViewModel>();
            container.RegisterType<IApplyTemplateWindowViewModel, ApplyTemplateWindowViewModel>();
            container.RegisterType<IAppSettingViewModel, AppSettingViewModel>();
            container.RegisterType<ITrackingViewModel, TrackingViewModel>();
            container.RegisterType<IApplicationHomeViewModel, ApplicationHomeViewModel>();
            container.RegisterType<IDebugViewModel, DebugViewModel>();
            container.RegisterType<ISettingWindowViewModel, SettingWindowViewModel>();
            // Resolved by WorkingHoursSettingsControl's constructor; because the mapping is
            // transient, each new control gets its own view model instance.
            container.RegisterType<IWorkingHoursViewModel, WorkingHoursViewModel>();
            container.RegisterType<IMyActivityViewModel, MyActivityViewModel>();
            container.RegisterType<IActivityViewModel, ActivityViewModel>();
            container.RegisterType<IUpcommingMeetingControlViewModel, UpcommingMeetingControlViewModel>();
            container.RegisterType<IUpcommingMeetingListItemViewModel, UpcommingMeetingListItemViewModel>();
            container.RegisterType<IUpcomingCalendarEventControlViewModel, UpcomingCalendarEventControlViewModel>();
            container.RegisterType<IUpcomingCalendarEventListItemViewModel, UpcomingCalendarEventListItemViewModel>();

            container.RegisterType<ITasksListViewModel, TasksListViewModel>();
            container.RegisterType<IYesterdayActivityViewModel, YesterdayActivityViewModel>();
            container.RegisterType<IHomeHeaderViewModel, HomeHeaderViewModel>();
            container.RegisterType<IMainWindowViewModel, MainWindowViewModel>();
            container.RegisterType<IChangePasswordViewModel, ChangePasswordViewModel>();
            container.RegisterType<IChangePasswordControlViewModel, ChangePasswordControlViewModel>();

            container.RegisterType<ISwapShiftWindowViewModel, SwapShiftWindowViewModel>();
        }
    }
}
