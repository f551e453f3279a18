namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// Generic dynamic configuration item received with the server configuration.
    /// </summary>
    public class DynamicConfigurationItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// DynamicConfigurationService never reads ValueType; callers choose the parse type by
        /// calling the matching getter.
        /// </summary>
        public string ValueType { get; set; }

        public override string ToString()
        {
            // A null Key, Value or ValueType renders as empty text.
            return $"{Key}={Value} ({ValueType})";
        }
    }
}
