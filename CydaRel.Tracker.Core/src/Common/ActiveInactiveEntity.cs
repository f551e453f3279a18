using System.Collections.Generic;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// A span of indexes from FromValue to ToValue, marked active or idle. EntityContext carries
    /// whatever data the span was built from, and SubActiveInactiveEntities starts as an empty
    /// list, so sub-blocks can be added without a null check.
    /// </summary>
    public class ActiveInactiveEntity
    {
        /// <summary>
        /// If an active block, IsActive = true else false
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Index from value.
        /// </summary>
        public long FromValue { get; set; }

        /// <summary>
        /// Index To value.
        /// </summary>
        public long ToValue { get; set; }

        public long FirstActiveValue { get; set; }

        public long LastActiveValue { get; set; }

        /// <summary>
        /// This binds to the linked data, so that the datatypes
        /// could use any databound entity
        /// </summary>
        public object EntityContext { get; set; }

        /// <summary>
        /// !IsActive
        /// </summary>
        public bool IsInactive
        {
            get
            {
                return !IsActive;
            }
        }

        /// <summary>
        /// If the ActiveInactiveBlock has working contextIndex
        /// say the ApplicationDateTimeEntity
        /// </summary>
        public int WorkingContextIndex { get; set; }

        /// <summary>
        /// If the Block is split into multiple blocks
        /// </summary>
        public List<ActiveInactiveEntity> SubActiveInactiveEntities { get; set; }
            = new List<ActiveInactiveEntity>();
    }
}
