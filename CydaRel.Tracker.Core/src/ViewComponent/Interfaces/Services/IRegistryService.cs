/*
 * Contract with a single parameterless method returning the encrypted key string.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;
public interface IRegistryService
{
    string GetEncryptedKey();
}
