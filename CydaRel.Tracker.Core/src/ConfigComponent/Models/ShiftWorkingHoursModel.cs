namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// Working hours of a shift, listed apart from the regular working hours.
    /// </summary>
    public class ShiftWorkingHoursModel
    {
    }
}
