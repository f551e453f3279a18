// Stand-in for Xamarin.Mac's Foundation.NSArray, so the project's macOS code runs on Linux.
namespace Foundation;

public class NSArray : NSObject
{
    private readonly NSObject[] _items;

    public NSArray(params NSObject[] items)
    {
        _items = items;
    }

    public nuint Count => (nuint)_items.Length;

    public T GetItem<T>(nuint index) where T : NSObject
    {
        return _items[index] as T;
    }
}
