/*
 * Builds an Avalonia user control for time events, loading its markup and binding it to a view
 * model resolved from the application's Unity container.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public partial class TimeEventsControl : UserControl, ITimeEventsControl
{
    public TimeEventsControl()
    {
        Utilities.TryCatch("Entering into TimeEventsControl view", () =>
        {
            // Markup is loaded first, so the controls exist before the DataContext below is set.
            AvaloniaXamlLoader.Load(this);
            // ITimeEventsViewModel must already be registered in this container when the control
            // is constructed, otherwise Resolve throws inside the TryCatch lambda.
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ITimeEventsViewModel>();
        });
    }
}
