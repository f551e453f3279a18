using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ConfigComponent.Interfaces
{
    /// <summary>
    /// Application DateTime Event Handler Args
    /// </summary>
    public class ApplicationDateTimeEventHandlerArgs
    {
        /// <summary>
        /// Application DateTime Entity
        /// </summary>
        public ApplicationDateTimeEntity ApplicationDateTimeEntity { get; set; }
    }
}
