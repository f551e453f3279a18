namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// How the site has the tracker run for the user.
    /// </summary>
    public enum TypeOfTrackingEnum
    {
        Interactive = 0,
        Unattended = 1
    }
}
