/*
 * Writes one log line with the file version of the executing assembly, read from that assembly's
 * file on disk. LogProcessorInfo has an empty body and logs nothing.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.MacOS.MaintenanceComponent;
/// <summary>
/// Service which logs the file version of the application
/// </summary>
public class SystemInfoService : ISystemInfoService
{
	private readonly ILoggingManager _loggingManager;
	public SystemInfoService(ILoggingManager loggingManager)
	{
		_loggingManager = loggingManager;
	}

	/// <inheritdoc />
	public void LogFileVersion()
	{
		try
		{
			var stringBuilder = new StringBuilder();

			Assembly verCheckAssemblyRef = Assembly.GetExecutingAssembly();
			// The version is read from the file at the assembly's Location, not from assembly
			// attributes.
			var fileVersion = FileVersionInfo.GetVersionInfo(verCheckAssemblyRef.Location).FileVersion;
			stringBuilder.AppendLine($"File Version: {fileVersion}");

			_loggingManager.Info(stringBuilder.ToString());
		}
		catch (Exception ex)
		{
			// Any exception raised while reading or logging the version is caught here and logged
			// with the method and class names, so it never reaches the caller.
			_loggingManager.Error(ex, nameof(LogFileVersion), nameof(SystemInfoService));
		}
	}

	/// <inheritdoc />
	public void LogProcessorInfo()
	{
	}
}
