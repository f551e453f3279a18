using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;

namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

/// <summary>
/// Keeps the signed-in user's context between runs.
/// </summary>
public interface IUserContextRegistryService
{
    void SaveUserContextToRegistry(UserContextAppEntity userContextAppEntity, string nameOfPropertyToUpdate);

    UserContextAppEntity GetUserContextFromRegistry();
}
