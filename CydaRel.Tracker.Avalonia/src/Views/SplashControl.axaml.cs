/*
 * Avalonia user control for the splash view, exposed to the rest of the program through
 * ISplashControl.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Converters;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public partial class SplashControl : UserControl, ISplashControl
{
    public SplashControl()
    {
        // Loads the paired AXAML markup into this control; without this call the control has no
        // content.
        this.InitializeComponent();
    }
}
