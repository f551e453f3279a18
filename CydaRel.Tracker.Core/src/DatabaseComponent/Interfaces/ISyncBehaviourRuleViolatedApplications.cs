using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.DatabaseComponent.Interfaces
{
    public interface ISyncBehaviourRuleViolatedApplications
    {
        Task SyncBehaviourRuleViolatedApplicationsFromInMemoryToLocalDatabase();
    }
}
