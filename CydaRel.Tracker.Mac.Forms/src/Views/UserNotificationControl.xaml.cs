/*
 * Builds its XAML-defined content, then binds it to a user notification view model resolved from
 * the application's Unity container.
 */
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserNotificationControl : ContentView, IUserNotificationControl
    {
        public UserNotificationControl()
        {
            InitializeComponent();
            // Resolved during construction, so the container must already be configured before
            // this view is created.
            BindingContext = ApplicationUnityConfig.UnityContainer.Resolve<IUserNotificationViewModel>();
        }
    }
}
