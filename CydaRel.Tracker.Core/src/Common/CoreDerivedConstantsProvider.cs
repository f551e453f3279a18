using System;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// Builds every install, data, registry and startup-shortcut path from configuration. The
    /// members are expression-bodied, so each read recomputes its value from the current
    /// configuration.
    /// </summary>
    public abstract class CoreDerivedConstantsProvider : ICydaRelDerivedConstantsProvider
    {
        private readonly IConfigManager _configManager;
        private readonly ILoggingManager _loggingManager;
        private readonly INativeEnvironmentWrapper _nativeEnvironmentWrapper;
        /// <summary>
        /// Read once, straight from Environment rather than through _nativeEnvironmentWrapper. Only
        /// the install-side paths depend on this field.
        /// </summary>
        private string programFilesX86Path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

        protected CoreDerivedConstantsProvider(IConfigManager configManager, ILoggingManager loggingManager, INativeEnvironmentWrapper nativeEnvironmentWrapper)
        {
            _configManager = configManager;
            _loggingManager = loggingManager;
            _nativeEnvironmentWrapper = nativeEnvironmentWrapper;
        }
        /// <summary>
        /// With a ProductBaseFolder of "Foo", this yields "&lt;ProgramFilesX86&gt;\Foo".
        /// </summary>
        public string CydaRelProductInstallFolder => programFilesX86Path + "\\" + _configManager.ProductBaseFolder;

        public string CydaRelCurrentProductName => _configManager.ProductModuleName;

        /// <summary>
        /// Per-user data root under LocalApplicationData. All filedb folders below are derived from
        /// it.
        /// </summary>
        public string CydaRelProductBaseFolder =>
            _nativeEnvironmentWrapper.GetFolderPath(EnvironmentSpecialFolderEnum.LocalApplicationData) + "\\" + _configManager.ProductBaseFolder;

        public string CydaRelApplicationExeFullPath => CydaRelProductInstallFolder + "\\" +
                                                         CydaRelCurrentProductName +
                                                         ".exe";

        /// <summary>
        /// With a ProductModuleName of "Foo", this is "Foo.silent.boot". The Aos key below would be
        /// "Foo.aos.silent.boot".
        /// </summary>
        public string StartupUserRegistryFullKey => _configManager.ProductModuleName + ".silent.boot";

        public string AosStartupUserRegistryFullKey => _configManager.ProductModuleName + ".aos.silent.boot";

        /// <summary>
        /// These names are relative and start at "SOFTWARE\". With a product name of "Foo", this is
        /// "SOFTWARE\Foo\LoggedInUserContext".
        /// </summary>
        public string UserContextRegistryFullPath => "SOFTWARE\\" +
                                                     CydaRelCurrentProductName + "\\LoggedInUserContext";

        public string ApplicationContextRegistryFullPath => "SOFTWARE\\" +
                                                            CydaRelCurrentProductName + "\\AppContext";

        public string DeviceContextRegistryFullPath => "SOFTWARE\\" +
                                                       CydaRelCurrentProductName + "\\DeviceContext";

        public string StartupShortCutPathLink => _nativeEnvironmentWrapper.GetFolderPath(EnvironmentSpecialFolderEnum.Startup) + "\\" + _configManager.ProductModuleName + ".lnk";
        public string AosStartupShortCutPathLink => _nativeEnvironmentWrapper.GetFolderPath(EnvironmentSpecialFolderEnum.Startup) + "\\" + _configManager.ProductModuleName + ".aos.lnk";

        public string AosIsRestartedFullKey => "IsAosRestartedForOneTime";

        /// <summary>
        /// Overriding this also moves ScreenshotsFolderBasePath, which is built on it.
        /// EventsFileDbFolderBasePath is not built on it and stays under CydaRelProductBaseFolder.
        /// </summary>
        public virtual string FileDbFolderBasePath => CydaRelProductBaseFolder + "\\filedb\\";
        public string ScreenshotsFolderBasePath => FileDbFolderBasePath + "\\screenshots\\";

        /// <summary>
        /// Built from CydaRelProductBaseFolder rather than FileDbFolderBasePath, so overriding
        /// FileDbFolderBasePath leaves this path unchanged.
        /// </summary>
        public virtual string SummaryFileDbFolderBasePath => CydaRelProductBaseFolder + "\\filedb\\Summaries\\";

        public string EventsFileDbFolderBasePath => CydaRelProductBaseFolder + "\\filedb\\Events\\";

        /// <summary>
        /// With a product name of "Foo", the file name is "Aos.Foo.exe" in the same install folder
        /// as the main exe.
        /// </summary>
        public string AosApplicationExeFullPath => CydaRelProductInstallFolder + "\\" + "Aos." +
                                                   CydaRelCurrentProductName +
                                                   ".exe";

        public void LogEntries()
        {
            _loggingManager.Info($"CydaRelCurrentProductName = {CydaRelCurrentProductName}");
            _loggingManager.Info($"CydaRelProductBaseFolder = {CydaRelProductBaseFolder}");
            _loggingManager.Info($"CydaRelApplicationExeFullPath = {CydaRelApplicationExeFullPath}");
            _loggingManager.Info($"StartupUserRegistryFullKey = {StartupUserRegistryFullKey}");
            _loggingManager.Info($"UserContextRegistryFullPath = {UserContextRegistryFullPath}");
            _loggingManager.Info($"DeviceContextRegistryFullPath = {DeviceContextRegistryFullPath}");
            _loggingManager.Info($"StartupShortCutPathLink = {StartupShortCutPathLink}");
            _loggingManager.Info($"FileDbFolderBasePath = {FileDbFolderBasePath}");
            _loggingManager.Info($"SummaryFileDbFolderBasePath = {SummaryFileDbFolderBasePath}");
            _loggingManager.Info($"AosApplicationExeFullPath = {AosApplicationExeFullPath}");
            _loggingManager.Info($"AosIsRestartedFullKey = {AosIsRestartedFullKey}");
        }
    }
}
