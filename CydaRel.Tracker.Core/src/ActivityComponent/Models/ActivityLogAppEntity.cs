using System;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    /// <summary>
    /// One application-usage stretch, with the behaviour rule it matched (if any).
    /// </summary>
    public class ActivityLogAppEntity
    {
        public Guid Id { get; set; }

        public Guid? UserId { get; set; }

        public Guid? RuleId { get; set; }

        public Guid? ApplicationId { get; set; }

        public DateTime TimeSheetDate { get; set; }

        public DateTime ApplicationStartTime { get; set; }

        public DateTime ApplicationEndTime { get; set; }

        public int? ActionFrequency { get; set; }

        public bool? ActionInstantly { get; set; }

        public int? ActionTimeOut { get; set; }

        public bool? IsBehaviourRuleApplicabilityByCategory { get; set; }

        public string MatchDetails { get; set; }

        public string MatchedBehaviourRuleLookUpWord { get; set; }

        public int? TimeActive { get; set; }

        public int? TimeFocus { get; set; }

        public string ViolationDetails { get; set; }

        public override string ToString()
        {
            return $"ActivityLog[Id={Id} UserId={UserId} RuleId={RuleId} ApplicationId={ApplicationId} " +
                   $"TimeSheetDate={TimeSheetDate:yyyy-MM-dd} Start={ApplicationStartTime:O} End={ApplicationEndTime:O} " +
                   $"LookUpWord={MatchedBehaviourRuleLookUpWord} MatchDetails={MatchDetails}]";
        }
    }
}
