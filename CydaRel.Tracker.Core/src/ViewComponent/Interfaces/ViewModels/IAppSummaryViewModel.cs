/*
 * Contract with one parameterless method that loads the day's app summary.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

public interface IAppSummaryViewModel
{
    void LoadAppSummaryDetailsForTheDay();
}
