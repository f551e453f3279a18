namespace CydaRel.Tracker.Core.Common.Network;

/// <summary>
///     Network Status Changed handler.
/// </summary>
public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedArgs e);
