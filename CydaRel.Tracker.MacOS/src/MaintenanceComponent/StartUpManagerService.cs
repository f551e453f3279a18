/*
 * Every member of this startup manager has an empty body, so adding to startup and creating or
 * deleting scheduled tasks do nothing, whatever prefix is passed.
 */
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.MacOS.MaintenanceComponent;
/// <summary>
/// StartUpManagerService
/// </summary>
public class StartUpManagerService : IStartUpManagerService
{
	/// <inheritdoc />
	public void AddApplicationToCurrentUserStartup()
	{
	}

	/// <inheritdoc />
	public void CreateTaskScheduler(string prefix)
	{
	}
	public void DeleteTaskScheduler(string prefix)
	{
	}
}
