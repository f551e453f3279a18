using System;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// One application behaviour rule of the configuration: an application whose name holds LookUpWord is limited to
    /// TimeFocus minutes at a stretch and TimeActive minutes a day; a violation alerts the manager (ActionInstantly) at
    /// most ActionFrequency times a day, ActionTimeOut minutes apart.
    /// </summary>
    public class BehaviourRuleModel
    {
        public Guid RuleId { get; set; }

        public Guid ApplicationId { get; set; }

        public string LookUpWord { get; set; }

        public bool? IsBehaviourRuleApplicabilityByCategory { get; set; }

        public int? TimeFocus { get; set; }

        public int? TimeActive { get; set; }

        public bool? ActionInstantly { get; set; }

        public int? ActionFrequency { get; set; }

        public int? ActionTimeOut { get; set; }
    }
}
