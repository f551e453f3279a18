using Avalonia.Controls;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The window has no .axaml: its layout is built in code by PopulateLayout (TrackerInteractiveControl.PopulateLayout).
    /// </summary>
    public partial class TrackerInteractiveControl
    {
        private Border InnerBorder;

        private void InitializeComponent()
        {
            PopulateLayout(null, this);
            InnerBorder = this.FindControl<Border>("InnerBorder");
        }
    }
}
