using System;

namespace CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors
{
    public class ConnectedStandbyEventArgs : EventArgs
    {
    }
}
