using System;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    /// <summary>
    /// A reason the user can pick to explain a work-time rule violation; a null category applies
    /// to every rule category.
    /// </summary>
    public class WorkMatrixViolationReasons
    {
        public Guid? Id { get; set; }

        public string Reason { get; set; }

        public string Description { get; set; }

        public RuleCategoryEnum? RuleCategoryEnum { get; set; }
    }
}
