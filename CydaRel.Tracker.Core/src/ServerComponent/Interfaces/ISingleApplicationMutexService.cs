/*
 * Contract with Initialize and EnsureAosIsRunning, and disposable through IDisposable.
 */
using System;

namespace CydaRel.Tracker.Core.ServerComponent.Interfaces;

public interface ISingleApplicationMutexService : IDisposable
{
    void Initialize();

    void EnsureAosIsRunning();
}
