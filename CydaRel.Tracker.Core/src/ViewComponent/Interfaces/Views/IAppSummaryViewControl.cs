namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

/// <summary>
/// The page listing the day's application usage.
/// </summary>
public interface IAppSummaryViewControl
{
}
