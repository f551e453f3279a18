namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>
    /// An application and the time spent in it during the day.
    /// </summary>
    public class AppUsageDetailsModel
    {
        public string ProcessName { get; set; }

        public long SpentTimeInMilliseconds { get; set; }
    }
}
