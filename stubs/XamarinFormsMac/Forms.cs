// Stand-in for Xamarin.Forms' macOS platform start (Xamarin.Forms.Forms.Init from Xamarin.Forms.Platform.macOS), so the
// Xamarin.Forms Mac app (008, 011) runs on Linux. It hands Xamarin.Forms a working platform (MacPlatformServices) and
// the system resources that Application asks for; nothing is drawn.
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.MacOS;

namespace Xamarin.Forms;

public static class Forms
{
    public static bool IsInitialized { get; private set; }

    public static void Init()
    {
        if (IsInitialized)
        {
            return;
        }

        Device.PlatformServices = new MacPlatformServices();
        Device.SetIdiom(TargetIdiom.Desktop);
        DependencyService.Register<ISystemResourcesProvider, MacSystemResourcesProvider>();
        IsInitialized = true;
    }
}
