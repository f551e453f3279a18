using System;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    /// <summary>
    /// One stretch of the day in a single tracker status (working, idle, break, offline). An open
    /// stretch has no end.
    /// </summary>
    public class DayActivitySummaryModel
    {
        public Guid? UserId { get; set; }

        public DateTime TimeSheetDate { get; set; }

        public TrackerStatusEnum TrackerStatus { get; set; }

        public ApplicationDateTimeEntity StartApplicationDateTimeEntity { get; set; }

        public ApplicationDateTimeEntity EndApplicationDateTimeEntity { get; set; }

        public Guid? BreakReasonId { get; set; }

        public string BreakReason { get; set; }

        public string UserComments { get; set; }

        public string BreakQuestionAndAnswerJson { get; set; }
    }
}
