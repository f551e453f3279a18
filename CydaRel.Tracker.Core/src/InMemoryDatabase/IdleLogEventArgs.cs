using System;

namespace CydaRel.Tracker.Core.InMemoryDatabase
{
    /// <summary>
    /// The idle period the user has just answered for.
    /// </summary>
    public class IdleLogEventArgs : EventArgs
    {
        public IdleLogEventArgs(IdleConstructionIdleLogEntityModel idleLog)
        {
            IdleLog = idleLog;
        }

        public IdleConstructionIdleLogEntityModel IdleLog { get; }
    }
}
