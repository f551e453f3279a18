/*
 * Disposable application controller contract with a single asynchronous Initialize step.
 */
using System;
using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ApplicationComponent;

public interface IApplicationController : IDisposable
{
    Task Initialize();
}
