using System;
using System.Collections.Generic;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// A question asked when the user picks a break reason (the reason's QuestionJson holds a list of them). A
    /// descriptive question takes a typed answer, the others one of their options.
    /// </summary>
    public class BreakQuestion
    {
        public Guid? Id { get; set; }

        public string Question { get; set; }

        public bool IsDescriptive { get; set; }

        public List<BreakQuestionOption> Options { get; set; } = new List<BreakQuestionOption>();

        public BreakQuestionOption SelectedOption { get; set; }

        public string Answer { get; set; }
    }
}
