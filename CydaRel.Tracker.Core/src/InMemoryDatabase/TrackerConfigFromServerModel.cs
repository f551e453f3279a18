using System.Collections.Generic;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.InMemoryDatabase
{
    /// <summary>
    /// The tracker configuration handed out by the server.
    /// </summary>
    public class TrackerConfigFromServerModel
    {
        public UserContextModel UserContext { get; set; }

        /// <summary>
        /// Whether the user drives the tracker (Interactive) or it runs on its own (Unattended).
        /// </summary>
        public TypeOfTrackingEnum TypeOfTracking { get; set; }

        public List<WorkingHoursModel> WorkHours { get; set; }

        public InteractiveModeSettingsModel InteractiveModeSettings { get; set; }

        public TrackerSettingsModel TrackerSettings { get; set; }

        public TrackerFeaturesModel TrackerFeatures { get; set; }

        public StorageConfigurationModel StorageConfiguration { get; set; }

        public List<DynamicConfigurationItem> DynamicConfigurations { get; set; }

        /// <summary>
        /// The break reasons the company offers when the user pauses.
        /// </summary>
        public List<BreakReasonsModel> BreakReasons { get; set; }

        /// <summary>
        /// The application behaviour rules the tracking tick matches the active application against.
        /// </summary>
        public List<BehaviourRuleModel> BehaviourRules { get; set; }
    }
}
