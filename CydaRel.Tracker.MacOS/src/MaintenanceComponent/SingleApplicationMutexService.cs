/*
 * Keeps only the earliest started copy of the running program. Initialize lists every process with
 * the current process's name and orders them by start time. It asks the UI thread to kill each one
 * after the first, then ends the current process if it is not that first one. The other interface
 * members have empty bodies, and IsAosMutexFound always returns false.
 */
using System;
using System.Diagnostics;
using System.Linq;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;

namespace CydaRel.Tracker.MacOS.MaintenanceComponent;
public class SingleApplicationMutexService : ISingleApplicationMutexService, IDisposable
{
	private readonly ITaskWrapper _taskWrapper;
	private readonly ILoggingManager _loggingManager;

	public SingleApplicationMutexService(ITaskWrapper taskWrapper, ILoggingManager loggingManager)
	{
		_taskWrapper = taskWrapper;
		_loggingManager = loggingManager;
	}

	/// <summary>
	/// Initialize
	/// </summary>
	public void Initialize()
	{
		Utilities.TryCatch("Initialize() SingleApplicationMutexService", () =>
		{
			var currentProcess = Process.GetCurrentProcess();
			// The ".app"-stripped name is used only in the log line. The process lookup below uses
			// the raw ProcessName.
			var processName = GetNormalizedProcessName(currentProcess);

			var cydaRelProcesses = Process.GetProcessesByName(currentProcess.ProcessName);

			_loggingManager.Info($"Process name => {processName}  Process Id => {currentProcess.Id}  Start Time => {currentProcess.StartTime}");
			_loggingManager.Info($"Number of processes running => {cydaRelProcesses.Length}");

			if (cydaRelProcesses.Length > 1)
			{
				// The earliest start time is the instance to keep. With processes started at t=1,
				// 2 and 3, the processes started at t=2 and t=3 are killed.
				var processesSortedByStartTime = cydaRelProcesses.OrderBy(p => p.StartTime).ToList();

				foreach (var p in processesSortedByStartTime.Skip(1))
				{
					try
					{
						// Each kill is sent through the UI thread call. The try/catch keeps the
						// loop going if that call throws.
						_taskWrapper.ExecuteFunctionInUiThread("Trying to shutdown duplicate application instance", () =>
						{
							_loggingManager.Info($"Killing duplicate process {p.Id} started at {p.StartTime}...");
							p.Kill();
						});
					}
					catch (Exception ex)
					{
						_loggingManager.Error(ex, "Failed to terminate duplicate instance");
					}
				}
				// A later instance, including this one, ends itself here once the duplicates have
				// been handled.
				if (currentProcess.Id != processesSortedByStartTime.First().Id)
				{
					_loggingManager.Info("Current process is not the first instance. Exiting...");
					currentProcess.Kill();
				}
				else
				{
					_loggingManager.Info("Current process is the first instance. Continuing...");
				}
			}
		});
	}

	/// <summary>
	/// Once the name ends in ".app", every ".app" in it is removed, ignoring case, so "Tracker.app"
	/// becomes "Tracker".
	/// </summary>
	private static string GetNormalizedProcessName(Process proc)
	{
		var processName = proc.ProcessName;
		if (processName.EndsWith(".app", StringComparison.OrdinalIgnoreCase))
		{
			processName = processName.Replace(".app", string.Empty, StringComparison.OrdinalIgnoreCase);
		}

		return processName;
	}

	public bool IsAosMutexFound() => false;

	public void Dispose()
	{
	}

	public void EnsureAosIsRunning()
	{
	}
}
