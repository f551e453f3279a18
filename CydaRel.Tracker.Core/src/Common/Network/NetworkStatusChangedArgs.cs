using System;

namespace CydaRel.Tracker.Core.Common.Network;

/// <summary>
///     Event data of a network status change.
/// </summary>
public class NetworkStatusChangedArgs : EventArgs
{
}
