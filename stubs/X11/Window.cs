// Stand-in for the X11 helper library's X11.Window, as the Avalonia views (002) use it: the id (XID) of an X window.
namespace X11;

public readonly struct Window
{
    public Window(ulong id)
    {
        Id = id;
    }

    public ulong Id { get; }

    public static explicit operator Window(ulong id)
    {
        return new Window(id);
    }
}
