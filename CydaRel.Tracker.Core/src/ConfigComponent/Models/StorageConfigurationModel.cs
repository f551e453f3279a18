namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// Where the tracker stores its uploads, as the server configuration says.
    /// </summary>
    public class StorageConfigurationModel
    {
        public string SaveLocationMode { get; set; }
    }
}
