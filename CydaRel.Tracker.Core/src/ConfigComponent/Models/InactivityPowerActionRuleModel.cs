/*
 * Holds one rule's settings as plain mutable properties with no validation, and renders them all
 * as one comma-separated text line through ToString.
 */
namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    using System;
    using System.Text;

    public class InactivityPowerActionRuleModel
    {
        public Guid RuleId { get; set; }
        public string RuleName { get; set; }
        public int PowerAction { get; set; }
        public int AfterMinutes { get; set; }
        public bool ShowCountdownPopup { get; set; }
        public int CountdownSeconds { get; set; }
        public bool SendMail { get; set; }
        public bool SendFailureMail { get; set; }
        public string PopupMessage { get; set; }

        /// <summary>
        /// Lists every property in declaration order as "Name = value", with the bools printed as
        /// True or False.
        /// </summary>
        public override string ToString()
        {
            var strBuilder = new StringBuilder();
            strBuilder.Append($"RuleId = {RuleId}, ");
            // A null RuleName adds nothing here rather than throwing, giving "RuleName = , ".
            strBuilder.Append("RuleName = " + RuleName + ", ");
            strBuilder.Append($"PowerAction = {PowerAction}, ");
            strBuilder.Append($"AfterMinutes = {AfterMinutes}, ");
            strBuilder.Append($"ShowCountdownPopup = {ShowCountdownPopup}, ");
            strBuilder.Append($"CountdownSeconds = {CountdownSeconds}, ");
            strBuilder.Append($"SendMail = {SendMail}, ");
            strBuilder.Append($"SendFailureMail = {SendFailureMail}, ");
            // Has no trailing separator, since it is the last entry; a null message leaves the
            // line ending in "PopupMessage = ".
            strBuilder.Append("PopupMessage = " + PopupMessage);
            return strBuilder.ToString();
        }
    }
}
