/*
 * Contract with one parameterless method that loads the day's activity.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

public interface IMyActivityViewModel
{
    void LoadMyActivityDetailsForTheDay();
}
