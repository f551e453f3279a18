/*
 * Loads the control's XAML, finds a named inner control, takes its view model from the Unity
 * container, and refocuses that inner control whenever a break-reminder selection changes.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public class UserNotificationControl : UserControl, IUserNotificationControl
{
    internal UserControl UserNotificationControlName;

    public UserNotificationControl()
    {
        this.InitializeComponent();

        this.DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IUserNotificationViewModel>();
    }

    private void OnBreakReminderSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        this.UserNotificationControlName.Focus();
    }

    /// <summary>
    /// Sets UserNotificationControlName from the name scope, which is null when no scope exists;
    /// the focus handler depends on this lookup succeeding.
    /// </summary>
    [MemberNotNull(nameof(UserNotificationControlName))]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        this.UserNotificationControlName = this.FindNameScope()?.Find<UserControl>(name: "UserNotificationControlName");
    }
}
