// Stand-in for Xamarin.Mac's Foundation.NSUrl, so the project's macOS code runs on Linux.
namespace Foundation;

public class NSUrl : NSObject
{
    public NSUrl(string path)
    {
        Path = path;
    }

    public string Path { get; }
}
