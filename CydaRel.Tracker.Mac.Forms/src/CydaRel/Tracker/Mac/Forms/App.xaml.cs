using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms
{
    /// <summary>
    /// The Xamarin.Forms application of the Mac app. Its resources (App.xaml) must be current
    /// (Application.Current) before any view is built, as the views look their styles up there.
    /// The start makes TrackerInteractiveControl its main page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }
    }
}
