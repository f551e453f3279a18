/*
 * Wraps environment access: a value looked up by string key, a folder path resolved from
 * EnvironmentSpecialFolderEnum, and four read-only user name strings.
 */
using CydaRel.Tracker.Core.Common.Constants;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;

public interface INativeEnvironmentWrapper
{
    string GetEnvironmentValue(string key);

    string GetFolderPath(EnvironmentSpecialFolderEnum folderKey);

    string UserName { get; }

    string UserDomainName { get; }

    string UserUniqueName { get; }

    string UserPrincipalName { get; }
}
