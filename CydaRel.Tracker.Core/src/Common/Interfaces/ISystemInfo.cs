/*
 * Contract that fetches tracking system information from the agent asynchronously.
 */
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models.Hub;

namespace CydaRel.Tracker.Core.Common.Interfaces;

public interface ISystemInfo
{
    Task<TrackingSystemInfoModel> GetSystemInformationFromAgent();
}
