/*
 * Contract with an Initialize step and a boolean internet connection check.
 */
using CydaRel.Tracker.Core.Common.Enums;

namespace CydaRel.Tracker.Core.Common.Interfaces;

public interface INetworkCheckingService
{
    void Initialize();
    bool CheckForInternetConnection();
}
