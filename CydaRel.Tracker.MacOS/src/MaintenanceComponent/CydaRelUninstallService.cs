/*
 * Finds an uninstaller executable somewhere under the product base folder, copies it to a
 * temporary path ending in .exe and starts the copy, all inside one function handed to the task
 * wrapper to run on a new thread. FindFileFullPath supplies the path by searching the folder tree
 * depth first. When it finds no match, Uninstall logs that fact and returns without copying or
 * starting anything.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.MacOS.MaintenanceComponent;

public class CydaRelUninstallService : ICydaRelUninstallService
{
    private readonly ITaskWrapper _taskWrapper;
    private readonly ILoggingManager _loggingManager;
    private readonly IIoWrapper _ioWrapper;
    private readonly ICydaRelDerivedConstantsProvider _cydaRelDerivedConstantsProvider;

    public CydaRelUninstallService(ITaskWrapper taskWrapper, ILoggingManager loggingManager, IIoWrapper ioWrapper, ICydaRelDerivedConstantsProvider cydaRelDerivedConstantsProvider)
    {
        _taskWrapper = taskWrapper;
        _loggingManager = loggingManager;
        _ioWrapper = ioWrapper;
        _cydaRelDerivedConstantsProvider = cydaRelDerivedConstantsProvider;
    }

    public void Uninstall()
    {
        _taskWrapper.ExecuteFunctionInNewThread("Kick Starting Process Uninstall with path as " + _cydaRelDerivedConstantsProvider.CydaRelProductBaseFolder, () =>
        {
            _loggingManager.Info("Found base folder path for uninstall as - " + _cydaRelDerivedConstantsProvider.CydaRelProductBaseFolder);
            // The search returns null when no file matches, and the empty check below turns that
            // case into an early return.
            var uninstallExeFullPath = FindFileFullPath(_cydaRelDerivedConstantsProvider.CydaRelProductBaseFolder, "CydaRel.Tracker.Windows.Uninstall.exe");
            _loggingManager.Info("Found uninstall path as " + uninstallExeFullPath);

            if (string.IsNullOrEmpty(uninstallExeFullPath))
            {
                _loggingManager.Info("Returning from uninstall process as the uninstallExeFullPath was empty");
                return;
            }
            // GetTempFileName creates an empty file. ChangeExtension only alters the returned
            // string, so the copy goes to a new path beside that file, with the same name ending
            // in .exe.
            var uninstallTempFullPath = Path.GetTempFileName();
            _loggingManager.Info("Found temp path as " + uninstallTempFullPath);

            uninstallTempFullPath = Path.ChangeExtension(uninstallTempFullPath, ".exe");
            _ioWrapper.FileCopy(uninstallExeFullPath, uninstallTempFullPath);
            _loggingManager.Info("file copied to " + uninstallTempFullPath);

            using Process uninstallProcess = new ();
            uninstallProcess.StartInfo.FileName = uninstallTempFullPath;
            uninstallProcess.Start();
            _loggingManager.Info("Uninstall process started with " + uninstallTempFullPath);
        });
    }

    /// <summary>
    /// The search checks the files in a folder before any subfolder, comparing lowercased names so
    /// case is ignored. Subfolders are searched in descending lowercase order, so under "a" and "b"
    /// the "b" tree is searched first. The first match wins.
    /// </summary>
    private string FindFileFullPath(string parentDirectory, string fileName)
    {
        var currentPath = parentDirectory;
        var files = Directory.GetFiles(currentPath).OrderByDescending(x => x.ToLower()).ToList();
        foreach (var file in files)
        {
            if (Path.GetFileName(file).ToLower() == fileName.ToLower())
            {
                return file;
            }
        }
        var directories = Directory.GetDirectories(currentPath).OrderByDescending(x => x.ToLower()).ToList();
        foreach (var dir in directories)
        {
            var result = FindFileFullPath(dir, fileName);
            // A null or blank result from one subtree moves the search on to the next sibling
            // folder.
            if (!string.IsNullOrWhiteSpace(result))
            {
                return result;
            }
        }
        return default;
    }
}
