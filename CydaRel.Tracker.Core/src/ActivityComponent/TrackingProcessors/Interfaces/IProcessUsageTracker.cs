/*
 * Contract with two asynchronous queries for the active window, one of them the WithoutPId
 * variant, both returning process change arguments.
 */
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.ApplicationEventArgs;

namespace CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces;

public interface IProcessUsageTracker
{
    Task<ProcessChangeAccessArgs> GetActiveWindowDetails();
    Task<ProcessChangeAccessArgs> GetActiveWindowDetailsWithoutPId();
}
