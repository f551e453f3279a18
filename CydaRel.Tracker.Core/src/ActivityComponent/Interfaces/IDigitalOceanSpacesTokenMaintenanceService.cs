/*
 * Declares one asynchronous check-and-update of a user's DigitalOcean Spaces token, where
 * isForBackupToken defaults to false.
 */
using System;
using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    public interface IDigitalOceanSpacesTokenMaintenanceService
    {
        Task CheckAndUpdateTheDigitalOceanSpacesToken(Guid userId, bool isForBackupToken = false);
    }
}
