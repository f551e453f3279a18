namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>
    /// One row of the Apps tab.
    /// </summary>
    public class AppSummaryDisplayModel
    {
        public AppUsageDetailsModel AppDetails { get; set; }
    }
}
