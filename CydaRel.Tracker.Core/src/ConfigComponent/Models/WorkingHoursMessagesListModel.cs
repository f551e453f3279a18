namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// One line of the working-hours messages shown in the settings view.
    /// </summary>
    public class WorkingHoursMessagesListModel
    {
        public string Message { get; set; }
    }
}
