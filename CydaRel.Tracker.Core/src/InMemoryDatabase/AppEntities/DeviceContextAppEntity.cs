namespace CydaRel.Tracker.Core.InMemoryDatabase.AppEntities
{
    /// <summary>
    /// This device as the server registered it.
    /// </summary>
    public class DeviceContextAppEntity
    {
        public string DeviceId { get; set; }

        /// <summary>
        /// The version of the tracker running on this device, as the sign-in screen and the options show it.
        /// </summary>
        public string TrackerVersion { get; set; }
    }
}
