using System;

namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// Asks the server for storage credentials of a user.
    /// </summary>
    public class AzureSASUriSearchInputModel
    {
        public Guid UserId { get; set; }
        public Guid CompanyId { get; set; }
        public bool RequestingForBackupSas { get; set; }
    }
}
