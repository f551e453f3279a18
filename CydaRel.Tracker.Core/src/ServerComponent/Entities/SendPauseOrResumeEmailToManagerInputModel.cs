using System;

namespace CydaRel.Tracker.Core.ServerComponent.Entities
{
    /// <summary>
    /// A pause or a resume, sent so the server can mail the manager.
    /// </summary>
    public class SendPauseOrResumeEmailToManagerInputModel
    {
        public Guid? UserId { get; set; }
        public string BreakReason { get; set; }
        public DateTime PauseDateTime { get; set; }

        /// <summary>
        /// Null for a pause; the moment work resumed for a resume.
        /// </summary>
        public DateTime? ResumeDateTime { get; set; }

        public int PausePeriodInMinutes { get; set; }
    }
}
