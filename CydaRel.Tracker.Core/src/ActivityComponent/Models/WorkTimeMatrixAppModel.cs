using System;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    /// <summary>
    /// A work-time rule violation the user is asked to explain; stored as WorkTimeMatrixDbEntity.
    /// </summary>
    public class WorkTimeMatrixAppModel
    {
        public Guid Id { get; set; }
        public Guid RuleId { get; set; }
        public Guid UserId { get; set; }
        public int ConfigurationTypeEnum { get; set; }
        public string ActionMessageToTracker { get; set; }
        public int MinResponseLength { get; set; }
        public DateTime TimeSheetDate { get; set; }
        public string ViolationReason { get; set; }
        public bool Answered { get; set; }
        public bool IsPublished { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ActualValue_StringValue { get; set; }
        public long? ActualValue_IntValue { get; set; }
        public float ExpectedValue { get; set; }
        public bool IsLessThanSelected { get; set; }
        public Guid? ReasonOptionId { get; set; }
        public RuleCategoryEnum RuleCategoryEnum { get; set; }
        public bool isForMail { get; set; }
        public bool isMailSent { get; set; }
        public bool isMailProcessing { get; set; }
    }
}
