/*
 * Contract pairing a load of the day's events with a RelayCommand for refreshing them.
 */
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

public interface ITimeEventsViewModel
{
    void LoadEventsForTheDay();

    RelayCommand RefreshCommand { get; }
}
