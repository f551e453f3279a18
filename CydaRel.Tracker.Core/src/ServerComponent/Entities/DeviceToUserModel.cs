using System;

namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// Assigns a device to a user of a company.
    /// </summary>
    public class DeviceToUserModel
    {
        public Guid DeviceId { get; set; }
        public Guid UserId { get; set; }
        public Guid? CompanyId { get; set; }
    }
}
