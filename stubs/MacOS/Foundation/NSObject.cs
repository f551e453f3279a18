// Stand-in for Xamarin.Mac's Foundation.NSObject, so the project's macOS code runs on Linux. The "main thread" is one
// background thread that runs queued actions one after another, in the order they were queued.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Foundation;

public class NSObject : IDisposable
{
    private static readonly BlockingCollection<Action> MainQueue = new BlockingCollection<Action>();
    private static readonly Thread MainThread = StartMainThread();

    private readonly List<KeyValueObserver> _observers = new List<KeyValueObserver>();

    /// <summary>The key-value observers added with AddObserver and not yet disposed.</summary>
    public IReadOnlyList<KeyValueObserver> Observers
    {
        get
        {
            lock (_observers)
            {
                return _observers.ToArray();
            }
        }
    }

    /// <summary>Queues the action on the main thread and returns at once.</summary>
    public void BeginInvokeOnMainThread(Action action)
    {
        MainQueue.Add(action);
    }

    /// <summary>Runs the action on the main thread and waits for it; its exception is thrown here.</summary>
    public void InvokeOnMainThread(Action action)
    {
        if (Thread.CurrentThread == MainThread)
        {
            action();
            return;
        }

        ExceptionDispatchInfo failure = null;
        using (var done = new ManualResetEventSlim())
        {
            MainQueue.Add(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    failure = ExceptionDispatchInfo.Capture(ex);
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
        }

        failure?.Throw();
    }

    public IDisposable AddObserver(string key, NSKeyValueObservingOptions options, Action<NSObservedChange> observer)
    {
        var registration = new KeyValueObserver(key, options, observer, this);
        lock (_observers)
        {
            _observers.Add(registration);
        }

        return registration;
    }

    internal void RemoveObserver(KeyValueObserver registration)
    {
        lock (_observers)
        {
            _observers.Remove(registration);
        }
    }

    public virtual void Dispose()
    {
    }

    private static Thread StartMainThread()
    {
        var thread = new Thread(() =>
        {
            foreach (var action in MainQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // A Mac would end the app here; the stand-in reports it and goes on with the queue.
                    Console.Error.WriteLine(ex);
                }
            }
        })
        {
            IsBackground = true,
            Name = "NSObject main thread"
        };
        thread.Start();
        return thread;
    }
}
