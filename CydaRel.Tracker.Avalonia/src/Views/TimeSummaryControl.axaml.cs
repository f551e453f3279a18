using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;
using static CydaRel.Tracker.Core.Common.Utilities;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public class TimeSummaryControl : UserControl, ITimeSummaryControl
{
    public TimeSummaryControl()
    {
        TryCatch("Entering into TimeSummaryControl view", () =>
        {
            InitializeComponent();
            this.DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IDayActivitySummaryViewModel>();
        });
    }

    [ExcludeFromCodeCoverage]
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.3.0")]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
