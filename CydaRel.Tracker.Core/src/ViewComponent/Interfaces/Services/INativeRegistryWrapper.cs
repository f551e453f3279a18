/*
 * Contract reading one string value given a registry path and a key name.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;

public interface INativeRegistryWrapper
{
    string GetRegistryKeyValue(string path, string key);
}
