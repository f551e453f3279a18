using System;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    /// <summary>
    /// A request to pause tracking at PauseTime for PauseAmount, with an optional break reason.
    /// </summary>
    public class PauseCommandEventArgs : EventArgs
    {
        public PauseCommandEventArgs(ApplicationDateTimeEntity pauseTime, TimeSpan pauseAmount, string breakReason)
        {
            PauseTime = pauseTime;
            PauseAmount = pauseAmount;
            BreakReason = breakReason;
        }

        public ApplicationDateTimeEntity PauseTime { get; }

        public TimeSpan PauseAmount { get; }

        public string BreakReason { get; }

        public Guid? BreakReasonId { get; set; }
    }
}
