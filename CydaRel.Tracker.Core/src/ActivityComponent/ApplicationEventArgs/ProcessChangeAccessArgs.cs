using System;

namespace CydaRel.Tracker.Core.ActivityComponent.ApplicationEventArgs
{
    public class ProcessChangeAccessArgs : EventArgs
    {
        public string ApplicationName { get; set; }
    }
}
