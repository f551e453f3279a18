using Xamarin.Forms;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    /// <summary>
    /// The "Activity" panel that PauseOrResumeControl and ReadonlyDisplayControl lay over the usage
    /// area while IsMyActivityVisible is true. Nothing else names it or gives it content, so it is
    /// an empty panel.
    /// </summary>
    public class MyActivityControl : ContentView
    {
    }
}
