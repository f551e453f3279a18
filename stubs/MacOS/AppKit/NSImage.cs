// Stand-in for Xamarin.Mac's AppKit.NSImage, so the project's macOS code runs on Linux. A named image is the file of
// that name in the application's folder (the bundle's resources on a Mac); nothing is decoded or drawn.
using System.IO;
using Foundation;

namespace AppKit;

public class NSImage : NSObject
{
    private NSImage(string name, string path)
    {
        Name = name;
        Path = path;
    }

    public string Name { get; }

    public string Path { get; }

    /// <summary>The image file of that name beside the application or in its Resources folder, or null.</summary>
    public static NSImage ImageNamed(string name)
    {
        foreach (var folder in new[] { System.AppContext.BaseDirectory, System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources") })
        {
            var path = System.IO.Path.Combine(folder, name);
            if (File.Exists(path))
            {
                return new NSImage(name, path);
            }
        }

        return null;
    }
}
