// TaskTrackerMoreOptionsControl and TaskTrackerWorkingHoursControl import this namespace; no type of
// it is in the first commit and the pages bind the core's view models, so it is declared empty here.
namespace CydaRel.Tracker.Windows.ViewComponent.ViewModels
{
}
