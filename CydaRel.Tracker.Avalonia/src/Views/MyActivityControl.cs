using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The Activity tab: the day's detailed activity (IMyActivityViewModel's application spans); like the
    /// other tabs it covers the pause choices beneath it (PauseOrResumeControl lays the tabs over them).
    /// </summary>
    public partial class MyActivityControl : UserControl
    {
        public MyActivityControl()
        {
            AvaloniaXamlLoader.Load(this);
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IMyActivityViewModel>();
        }
    }
}
