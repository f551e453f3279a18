/*
 * Declares an application date-time event handler and a clock contract that fetches server time
 * through several methods, one with a timeout, and reports the current UTC time and its fetch
 * state.
 */
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ConfigComponent.Interfaces;

public delegate void ApplicationDateTimeEventHandler(object sender, ApplicationDateTimeEventHandlerArgs args);

public interface IApplicationDateTimeService
{
    ApplicationDateTimeEntity GetCurrentUtcDateTime();
    Task BlockingFetchServerDateTime();
    bool IsServerTimeSet { get; }
    bool FetchCycleRunning { get; }
    void FetchServerDateTimeAsync();
    Task RefreshServerTimeWithTimeout();
    Task<bool> SetTheTimeBaseLineFromTheServer();
}
