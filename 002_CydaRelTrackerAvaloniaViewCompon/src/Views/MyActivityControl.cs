using Avalonia.Controls;
using Avalonia.Media;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The Activity tab: the day's detailed activity. No view model serves it yet, so it stays an empty page; like the
    /// other tabs it covers the pause choices beneath it (PauseOrResumeControl lays the tabs over them).
    /// </summary>
    public class MyActivityControl : UserControl
    {
        public MyActivityControl()
        {
            Background = Brushes.White;
        }
    }
}
