// Stand-in for Xamarin.Mac's CoreFoundation.CFNotificationCenter, so the project's macOS code runs on Linux. Observers
// are held by name; Linux posts no distributed or Darwin notifications to them.
using System;
using System.Collections.Generic;
using Foundation;

namespace CoreFoundation;

public enum CFNotificationSuspensionBehavior
{
    DeliverImmediately = 4
}

public class CFNotificationCenter
{
    private readonly List<CFNotificationObserverToken> _observers = new List<CFNotificationObserverToken>();

    public static CFNotificationCenter Distributed { get; } = new CFNotificationCenter();

    public static CFNotificationCenter Darwin { get; } = new CFNotificationCenter();

    public IReadOnlyList<CFNotificationObserverToken> Observers
    {
        get
        {
            lock (_observers)
            {
                return _observers.ToArray();
            }
        }
    }

    /// <summary>
    /// The handler is only stored and never called here, whereas Core Foundation delivers posted
    /// notifications to it.
    /// </summary>
    public CFNotificationObserverToken AddObserver(string name, NSObject objectToObserve, Action<string, NSObject> notificationHandler,
        CFNotificationSuspensionBehavior suspensionBehavior)
    {
        var token = new CFNotificationObserverToken(name, objectToObserve, notificationHandler, suspensionBehavior);
        lock (_observers)
        {
            _observers.Add(token);
        }

        return token;
    }
}

public class CFNotificationObserverToken
{
    internal CFNotificationObserverToken(string name, NSObject objectToObserve, Action<string, NSObject> handler,
        CFNotificationSuspensionBehavior suspensionBehavior)
    {
        Name = name;
        ObjectToObserve = objectToObserve;
        Handler = handler;
        SuspensionBehavior = suspensionBehavior;
    }

    public string Name { get; }

    public NSObject ObjectToObserve { get; }

    public Action<string, NSObject> Handler { get; }

    public CFNotificationSuspensionBehavior SuspensionBehavior { get; }
}
