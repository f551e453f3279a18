/*
 * A view that takes its data context, the sync view model, from the application's shared Unity
 * container.
 */
using Avalonia.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public partial class SubscriptionEnded : UserControl
{
    public SubscriptionEnded()
    {
        InitializeComponent();

        // Set after InitializeComponent, once the markup's controls exist.
        DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ICydaRelSyncViewModel>();
        
    }
}
