/*
 * Contract offering two automatic login entry points, silent and interactive, and disposal.
 */
using System;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;

public interface IAutoLoginService : IDisposable
{
    void AutoLoginFromSilent();

    void AutoLoginFromInteractive();
}
