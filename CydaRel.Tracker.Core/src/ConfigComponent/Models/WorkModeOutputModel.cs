namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// The user's work mode and hybrid type as the hybrid work module reports them.
    /// </summary>
    public class WorkModeOutputModel
    {
    }
}
