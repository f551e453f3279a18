using CydaRel.Tracker.Avalonia;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;

namespace CydaRel.Tracker.MacOS.Common
{
    public class DerivedConstantsProvider: CoreDerivedConstantsProvider
    {
        private readonly IConfigManager _configManager;

        public DerivedConstantsProvider(
            IConfigManager configManager,
            ILoggingManager loggingManager,
            INativeEnvironmentWrapper nativeEnvironmentWrapper) : base(configManager, loggingManager, nativeEnvironmentWrapper)
        {
            _configManager = configManager;
        }

        /// <summary>
        /// Appends a trailing slash, so callers can concatenate file names directly. This depends
        /// on CydaRelDBPathNew not already ending with "/".
        /// </summary>
        public override string FileDbFolderBasePath => _configManager.CydaRelDBPathNew + "/filedb/";
    }
}
