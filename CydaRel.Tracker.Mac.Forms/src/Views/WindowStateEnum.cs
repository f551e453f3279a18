/*
 * Lists the two window states a view uses: normal or minimized.
 */
namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    public enum WindowStateEnum
    {
        Normal,
        Minimize
    }
}
