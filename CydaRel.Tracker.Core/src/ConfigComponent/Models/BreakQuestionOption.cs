using System;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// One answer a break question offers.
    /// </summary>
    public class BreakQuestionOption
    {
        public Guid? Id { get; set; }

        public string Name { get; set; }
    }
}
