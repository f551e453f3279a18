/*
 * Code-behind for the subscription-ended view, which binds its markup to the sync view model taken
 * from the application's Unity container.
 */
using System.Windows;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>
    /// Interaction logic for SubscriptionEnded.xaml
    /// </summary>
    public partial class SubscriptionEnded : UserControl
    {
        public SubscriptionEnded()
        {
            InitializeComponent();
            // Set after InitializeComponent; each new view resolves the model again from the
            // container.
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ICydaRelSyncViewModel>();
        }
    }
}
