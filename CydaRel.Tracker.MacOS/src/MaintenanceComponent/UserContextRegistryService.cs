/*
 * Persists the logged-in user's context as a JSON file under the configured data folder. The
 * method names say "registry", but the data goes to this file. Saving first fills a blank bearer
 * token from the in-memory copy and clears IsDirty once the write completes. Loading deserializes
 * the file and overrides IsAutoStartTracker from the server configuration held in the in-memory
 * database. Both paths run inside the Utilities try-catch helpers.
 */
using Newtonsoft.Json;
using Unity;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;

namespace CydaRel.Tracker.MacOS.MaintenanceComponent;
/// <summary>
/// UserContextRegistryService
/// </summary>
public class UserContextRegistryService : IUserContextRegistryService
{
	private readonly IIoWrapper _ioWrapper;
	private readonly IConfigManager _configManager;
	private readonly IUnityContainer _unityContainer;
	private readonly IInMemoryDb _inMemoryDb;

	public UserContextRegistryService(IIoWrapper ioWrapper, IConfigManager configManager, IUnityContainer unityContainer, IInMemoryDb inMemoryDb)
	{
		_ioWrapper = ioWrapper;
		_configManager = configManager;
		_unityContainer = unityContainer;
		_inMemoryDb = inMemoryDb;
	}

	/// <inheritdoc />
	public void SaveUserContextToRegistry(UserContextAppEntity userContextAppEntity, string nameOfPropertyToUpdate)
	{
		// A blank token on the entity is replaced with the in-memory one so that a save does not
		// erase a stored token. If there is no in-memory context, the token becomes null.
		if (string.IsNullOrWhiteSpace(userContextAppEntity.BearerToken))
		{
			userContextAppEntity.BearerToken = _inMemoryDb.UserContextAppEntity?.BearerToken;
		}	

		Utilities.TryCatch("Saving User context to registry key", () =>
		{
			var userAppContextJson = JsonConvert.SerializeObject(userContextAppEntity);
			if (!string.IsNullOrWhiteSpace(userAppContextJson))
			{
				// The JSON text comes first and the path second, matching this wrapper's parameter
				// order. IsDirty is cleared only if the write returns without throwing.
				_ioWrapper.FileWriteAllText(userAppContextJson, GetUserAppContextJsonPath());
				userContextAppEntity.IsDirty = false;
			}
		});
	}

	/// <inheritdoc />
	public UserContextAppEntity GetUserContextFromRegistry()
	{
		return Utilities.TryCatchFunc("Getting User context from registry key",() =>
		{
			var userAppContextJson = _ioWrapper.ReadAllText(GetUserAppContextJsonPath());

			if (!string.IsNullOrWhiteSpace(userAppContextJson))
			{
				UserContextAppEntity userContextAppEntity = JsonConvert.DeserializeObject<UserContextAppEntity>(userAppContextJson);
				var inMemoryDb = _unityContainer.Resolve<IInMemoryDb>();
				// Unattended tracking, or no ability to finish, always forces auto-start, whatever
				// was saved. At start no configuration is known yet.
				if (inMemoryDb.TrackerConfigFromServer?.TypeOfTracking == Core.ConfigComponent.Models.TypeOfTrackingEnum.Unattended || inMemoryDb.TrackerConfigFromServer?.InteractiveModeSettings.AbilityToFinish == false)
				{
					userContextAppEntity.IsAutoStartTracker = true;
				}
				else
				{
					// Any value other than true, including a missing one, becomes false.
					userContextAppEntity.IsAutoStartTracker = userContextAppEntity.IsAutoStartTracker is true;
				}

				return userContextAppEntity;
			}
			// An empty or whitespace-only file yields a fresh default entity, not null.
			return new UserContextAppEntity();
		}, null);
	}

	/// <summary>
	/// Builds &lt;CydaRelDBPathNew&gt;/&lt;ProductModuleName&gt;/LoggedInUserContext.json. The
	/// folder is created on every call, so reads and writes both find it.
	/// </summary>
	private string GetUserAppContextJsonPath()
	{
		var tempPath = "";
		tempPath = _ioWrapper.PathCombine(_configManager.CydaRelDBPathNew, _configManager.ProductModuleName);
		_ioWrapper.CreateDirectoryRecursively(tempPath);
		return _ioWrapper.PathCombine(tempPath, "LoggedInUserContext.json");
	}
}
