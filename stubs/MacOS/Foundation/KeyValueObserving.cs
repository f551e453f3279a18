// Stand-in for Xamarin.Mac's key-value observing types (Foundation), so the project's macOS code runs on Linux.
// Observers are held on the observed object; nothing on Linux reports changes to them.
using System;

namespace Foundation;

[Flags]
public enum NSKeyValueObservingOptions
{
    New = 1
}

public enum NSKeyValueChange
{
    Insertion = 2
}

public class NSObservedChange
{
    public NSKeyValueChange Change { get; set; }

    public NSObject NewValue { get; set; }
}

/// <summary>One AddObserver registration; disposing it removes it from the observed object.</summary>
public class KeyValueObserver : IDisposable
{
    private readonly NSObject _target;

    internal KeyValueObserver(string key, NSKeyValueObservingOptions options, Action<NSObservedChange> observer, NSObject target)
    {
        Key = key;
        Options = options;
        Observer = observer;
        _target = target;
    }

    public string Key { get; }

    public NSKeyValueObservingOptions Options { get; }

    public Action<NSObservedChange> Observer { get; }

    public void Dispose()
    {
        _target.RemoveObserver(this);
    }
}
