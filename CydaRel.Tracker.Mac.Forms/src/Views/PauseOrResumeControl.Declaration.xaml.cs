using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PauseOrResumeControl : ContentView, Core.ViewComponent.Interfaces.Views.IPauseOrResumeControl
    {
    }
}
