/*
 * A pop-up view that takes its view model from the app's Unity container, loads its XAML, and
 * passes pointer presses on its close element to that view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;
using Interfaces = CydaRel.Tracker.Core.ViewComponent.Interfaces;
namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;
public class PlayStoreLinkPopupControl : UserControl, Interfaces.Views.IPlayStoreLinkPopUpControl
{
    private readonly IPlayStoreViewModel _playStoreViewModel;
    public PlayStoreLinkPopupControl()
    {
        // Resolved before the XAML loads, so the field is set before any handler wired by the
        // markup can run.
        _playStoreViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IPlayStoreViewModel>();
        AvaloniaXamlLoader.Load(this);
    }
    private void OnPlayStoreCloseClicked(object sender, PointerPressedEventArgs e)
    {
        _playStoreViewModel.ClosePlayStoreOptionCommandHandler();
    }
}
