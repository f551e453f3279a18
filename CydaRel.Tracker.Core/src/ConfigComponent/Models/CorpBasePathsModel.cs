namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// The base addresses the corporate server keeps for a company: BackendBasePath is the
    /// company's site backend.
    /// </summary>
    public class CorpBasePathsModel
    {
        public string BackendBasePath { get; set; }
    }
}
