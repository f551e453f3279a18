using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    public interface ITaskPrefetchService
    {
        Task PrefetchAsync();
    }
}
