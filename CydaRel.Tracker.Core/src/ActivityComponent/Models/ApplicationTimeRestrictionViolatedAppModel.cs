using System;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    /// <summary>
    /// A violation mail already sent for a rule and application, kept to cap and space later mails.
    /// </summary>
    public class ApplicationTimeRestrictionViolatedAppModel
    {
        public Guid RunningAppId { get; set; }

        public Guid RuleId { get; set; }

        public Guid? UserId { get; set; }

        public Guid? ApplicationId { get; set; }

        public string LookUpWord { get; set; }

        public DateTime? LastEmailTriggeredTime { get; set; }

        public int? TimeActive { get; set; }

        public int? TimeFocus { get; set; }

        public bool IsForTimeActive { get; set; }

        public DateTime? TimeSheetDate { get; set; }
    }
}
