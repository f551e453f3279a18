namespace CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors
{
    /// <summary>
    ///     Connected Standby event handler.
    /// </summary>
    public delegate void ConnectedStandbyEventHandler(object sender, ConnectedStandbyEventArgs args);

    /// <summary>
    ///     Power mode change event handler.
    /// </summary>
    public delegate void PowerModeChangeEventHandler(object sender, PowerModeChangeEventArgs args);
}
