/*
 * Contract to initialize, show, reinitialize and refresh views, and to be disposed.
 */
using System;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces;

public interface IViewController : IDisposable
{
    void Initialize();

    void ShowViews();

    void ReInitialize();

    void RefreshVisibilities();
}
