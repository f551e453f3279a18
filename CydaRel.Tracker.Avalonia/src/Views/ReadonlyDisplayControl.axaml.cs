/*
 * Read-only tracking display that takes its view model from the shared Unity container and passes
 * taps on to that view model's resume and break-options commands.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public partial class ReadonlyDisplayControl : UserControl, IReadonlyDisplayControl
{
    public ReadonlyDisplayControl()
    {
        InitializeComponent();
        // The view model comes from the static container, so it must be registered before this
        // control is built.
        DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
    }

    private void ResumeCommand(object sender, TappedEventArgs e)
    {
        // Matches the concrete class, not the interface, so a null or different DataContext makes
        // the tap do nothing.
        if (DataContext is TrackingRepresentationViewModel viewModel)
        {
            viewModel.ResumeCommand.Execute(null);
        }
    }

    private void ShowBreakOptionsCommand(object sender, TappedEventArgs e)
    {
        if (DataContext is TrackingRepresentationViewModel viewModel)
        {
            viewModel.ShowBreakOptionsCommand.Execute(null);
        }
    }
}
