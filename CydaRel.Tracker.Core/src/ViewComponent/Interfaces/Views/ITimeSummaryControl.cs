namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The list of the day's activity periods.
/// </summary>
public interface ITimeSummaryControl
{
}
