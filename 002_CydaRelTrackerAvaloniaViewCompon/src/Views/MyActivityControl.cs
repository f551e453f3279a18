using Avalonia.Controls;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The Activity tab: the day's detailed activity. No view model serves it yet, so it stays an empty page.
    /// </summary>
    public class MyActivityControl : UserControl
    {
    }
}
