/*
 * Declares an enum that mirrors three Environment.SpecialFolder values and a provider of get-only
 * derived strings: product names and folders, executable paths, registry keys, startup shortcut
 * links and file database folders.
 */
using System;
namespace CydaRel.Tracker.Core.Common.Constants;


public enum EnvironmentSpecialFolderEnum
{
    /// <summary>
    /// Each member is cast from the matching Environment.SpecialFolder value, so casting back to
    /// Environment.SpecialFolder yields the same folder.
    /// </summary>
    LocalApplicationData = (int)Environment.SpecialFolder.LocalApplicationData,
    ApplicationData = (int)Environment.SpecialFolder.ApplicationData,
    Startup = (int)Environment.SpecialFolder.Startup
}

public interface ICydaRelDerivedConstantsProvider
{
    string CydaRelCurrentProductName { get; }
    string CydaRelProductBaseFolder { get; }
    string AosStartupUserRegistryFullKey { get; }
    string AosApplicationExeFullPath { get; }

    string CydaRelApplicationExeFullPath { get; }
    string StartupUserRegistryFullKey { get; }
    string UserContextRegistryFullPath { get; }
    string ApplicationContextRegistryFullPath { get; }
    string DeviceContextRegistryFullPath { get; }
    string StartupShortCutPathLink { get; }
    string AosStartupShortCutPathLink { get; }
    string AosIsRestartedFullKey { get; }
    string FileDbFolderBasePath { get; }
    string ScreenshotsFolderBasePath { get; }
    string SummaryFileDbFolderBasePath { get; }
    string EventsFileDbFolderBasePath { get; }
    /// <summary>
    /// LogEntries is the only member that is not a get-only string property.
    /// </summary>
    void LogEntries();
}
