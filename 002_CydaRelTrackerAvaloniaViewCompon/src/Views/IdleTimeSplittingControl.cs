using Avalonia.Controls;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The splitting of one idle period into parts, shown when the idle alert's split is enabled. No view model serves it yet, so it stays empty.
    /// </summary>
    public class IdleTimeSplittingControl : UserControl
    {
    }
}
