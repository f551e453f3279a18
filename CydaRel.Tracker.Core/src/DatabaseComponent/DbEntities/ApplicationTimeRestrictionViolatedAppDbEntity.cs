using SQLite;
using System;
using CydaRel.Tracker.Core.ActivityComponent.Models;

namespace CydaRel.Tracker.Core.DatabaseComponent.DbEntities
{
    /// <summary>
    /// A behaviour rule alert the tracker raised, kept so the day's alert limits hold across
    /// restarts. One row per alert: running application, rule, kind and alert time.
    /// </summary>
    public class ApplicationTimeRestrictionViolatedAppDbEntity
    {
        [PrimaryKey]
        public string Key { get; set; }
        public Guid RunningAppId { get; set; }
        public Guid RuleId { get; set; }
        public Guid? UserId { get; set; }
        public Guid? ApplicationId { get; set; }
        public string LookUpWord { get; set; }
        public bool IsForTimeActive { get; set; }
        public int? TimeActive { get; set; }
        public int? TimeFocus { get; set; }
        public DateTime? TimeSheetDate { get; set; }
        public DateTime? LastEmailTriggeredTime { get; set; }

        public ApplicationTimeRestrictionViolatedAppDbEntity()
        {
        }

        public ApplicationTimeRestrictionViolatedAppDbEntity(ApplicationTimeRestrictionViolatedAppModel model)
        {
            Key = $"{model.RunningAppId}:{model.RuleId}:{model.IsForTimeActive}:{model.LastEmailTriggeredTime:O}";
            RunningAppId = model.RunningAppId;
            RuleId = model.RuleId;
            UserId = model.UserId;
            ApplicationId = model.ApplicationId;
            LookUpWord = model.LookUpWord;
            IsForTimeActive = model.IsForTimeActive;
            TimeActive = model.TimeActive;
            TimeFocus = model.TimeFocus;
            TimeSheetDate = model.TimeSheetDate;
            LastEmailTriggeredTime = model.LastEmailTriggeredTime;
        }
    }
}
