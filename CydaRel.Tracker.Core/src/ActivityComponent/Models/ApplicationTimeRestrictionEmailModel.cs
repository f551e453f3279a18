using System;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    /// <summary>
    /// Body of the behaviour-rule violation mail sent through the server.
    /// </summary>
    public class ApplicationTimeRestrictionEmailModel
    {
        public Guid RuleId { get; set; }

        public Guid? UserId { get; set; }

        public Guid? CompanyId { get; set; }

        public Guid? ApplicationId { get; set; }

        public int ConfiguredTime { get; set; }

        public bool IsForTimeActive { get; set; }

        public bool? IsBehaviourRuleApplicabilityByCategory { get; set; }

        public string MatchedByLookUpWord { get; set; }

        public string MatchedDetails { get; set; }

        public string TimeSheetDate { get; set; }

        public string TimeSpent { get; set; }

        public string TrackerDetectedTime { get; set; }
    }
}
