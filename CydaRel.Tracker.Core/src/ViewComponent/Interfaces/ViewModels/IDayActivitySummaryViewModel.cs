/*
 * Contract pairing a load of the day's summary with a RelayCommand for refreshing it.
 */
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

public interface IDayActivitySummaryViewModel
{
    void LoadSummaryDetailsForTheDay();

    RelayCommand RefreshCommand { get; }
}
