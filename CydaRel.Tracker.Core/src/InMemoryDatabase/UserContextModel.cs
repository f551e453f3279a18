using System;

namespace CydaRel.Tracker.Core.InMemoryDatabase
{
    /// <summary>
    /// The user and company the server configuration is for.
    /// </summary>
    public class UserContextModel
    {
        public Guid? UserId { get; set; }

        public Guid? CompanyId { get; set; }
    }
}
