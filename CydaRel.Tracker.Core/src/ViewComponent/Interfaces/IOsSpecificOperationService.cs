/*
 * Contract for four operations: unblocking a named file with a bool result, hiding views in silent
 * mode, shutting down and restarting.
 */
using CydaRel.Tracker.Core.Common.Enums;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces;

public interface IOsSpecificOperationService
{
    bool UnblockFile(string fileName);

    void HideViewsOnSilentMode();

    void Shutdown();

    void Restart();
}
