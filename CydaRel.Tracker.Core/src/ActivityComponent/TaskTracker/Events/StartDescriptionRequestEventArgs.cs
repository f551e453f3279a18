using System;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events
{
    /// <summary>
    /// Asks the view for a description before a start; the view hands the text to Submit.
    /// </summary>
    public class StartDescriptionRequestEventArgs : EventArgs
    {
        public StartDescriptionRequestEventArgs(string targetLabel, string displayName, Action<string> submit)
        {
            TargetLabel = targetLabel;
            DisplayName = displayName;
            Submit = submit;
        }

        public string TargetLabel { get; }

        public string DisplayName { get; }

        public Action<string> Submit { get; }
    }
}
