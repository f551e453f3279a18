namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    /// <summary>
    /// Category of a work-time rule. The code names no member; values arrive from the server as numbers.
    /// </summary>
    public enum RuleCategoryEnum
    {
    }
}
