using Avalonia.Controls;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The work-location choice of hybrid workers, shown when the configuration offers hybrid work. No view model serves it yet, so it stays empty.
    /// </summary>
    public class HybridWorkControl : UserControl
    {
    }
}
