// Stand-in for Xamarin.Mac's ObjCRuntime.Selector, so the project's macOS code runs on Linux. It holds the selector's
// name; nothing sends it.
namespace ObjCRuntime;

public class Selector
{
    public Selector(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
