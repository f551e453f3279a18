// Stand-in for Xamarin.Mac's Foundation.NSString, so the project's macOS code runs on Linux.
namespace Foundation;

public class NSString : NSObject
{
    private readonly string _value;

    public NSString(string value)
    {
        _value = value;
    }

    public override string ToString()
    {
        return _value;
    }
}
