using System;

namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>
    /// A company the signed-in user belongs to, offered when the sign-in names more than one.
    /// </summary>
    public class CompanyUiEntity
    {
        public Guid? CompanyId { get; set; }

        public string CompanyName { get; set; }
    }
}
