using System;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// A break reason the server configures, offered when the user pauses.
    /// </summary>
    public class BreakReasonsModel
    {
        public Guid? Id { get; set; }
        public string BreakReason { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// True when time on this break counts as working time.
        /// </summary>
        public bool? IsWorking { get; set; }

        public bool? IsProductive { get; set; }

        /// <summary>
        /// The questions asked for this reason, as JSON.
        /// </summary>
        public string QuestionJson { get; set; }

        /// <summary>
        /// The reason's icon (a file or an avares:// address), shown beside it in the list.
        /// </summary>
        public string ImagePath { get; set; }
    }
}
