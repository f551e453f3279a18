/*
 * Shows an Avalonia control whose bindings use a login view model resolved from the application's
 * shared Unity container.
 */
namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

using global::Avalonia.Controls;

using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

using Unity;

public partial class BlockAutoUserCreationControl : UserControl
{
    private readonly ILoginViewModel _loginViewModel;
    public BlockAutoUserCreationControl()
    {
        InitializeComponent();

        _loginViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ILoginViewModel>();

        // Children inherit this DataContext, so markup bindings resolve against the resolved view
        // model.
        this.DataContext = _loginViewModel;
    }
}
