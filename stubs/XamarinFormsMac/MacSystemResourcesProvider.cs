// Stand-in for the system resources Xamarin.Forms' macOS platform provides (ISystemResourcesProvider), so the
// Xamarin.Forms Mac app (008, 011) runs on Linux. Application merges them under its own resources; the project's
// pages name no system style, so the dictionary holds none.
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.MacOS;

internal class MacSystemResourcesProvider : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources()
    {
        return new ResourceDictionary();
    }
}
