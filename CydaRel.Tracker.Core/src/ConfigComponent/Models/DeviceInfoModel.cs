using System;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// The device registration sent to the server.
    /// </summary>
    public class DeviceInfoModel
    {
        public string DeviceId { get; set; }
        public Guid? CompanyId { get; set; }
    }
}
