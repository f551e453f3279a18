// Stand-in for Xamarin.Mac's Foundation.NSBundle, so the project's macOS code runs on Linux. The main bundle's
// Info.plist is a plain in-memory dictionary filled from the entry assembly.
using System.Collections.Generic;
using System.Reflection;

namespace Foundation;

public class NSBundle : NSObject
{
    private static NSBundle _mainBundle;

    private NSBundle(Assembly assembly)
    {
        var name = assembly?.GetName();
        InfoDictionary["CFBundleName"] = name?.Name ?? string.Empty;
        var version = name?.Version;
        if (version != null)
        {
            InfoDictionary["CFBundleShortVersionString"] = version.ToString(3);
            InfoDictionary["CFBundleVersion"] = version.ToString();
        }
    }

    public static NSBundle MainBundle => _mainBundle ??= new NSBundle(Assembly.GetEntryAssembly());

    /// <summary>The bundle's Info.plist keys and values.</summary>
    public Dictionary<string, string> InfoDictionary { get; } = new Dictionary<string, string>();

    /// <summary>The value of an Info.plist key, or null when the key is absent.</summary>
    public NSObject ObjectForInfoDictionary(string key)
    {
        return InfoDictionary.TryGetValue(key, out var value) ? new NSString(value) : null;
    }
}
