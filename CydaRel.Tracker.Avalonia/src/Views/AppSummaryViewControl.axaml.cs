using Avalonia.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The Apps tab (the Avalonia form of 011's AppSummaryViewControl): time spent per application today.
    /// </summary>
    public partial class AppSummaryViewControl : UserControl, IAppSummaryViewControl
    {
        public AppSummaryViewControl()
        {
            InitializeComponent();
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IAppSummaryViewModel>();
        }
    }
}
