using CydaRel.Tracker.Core.Common.Enums;

namespace CydaRel.Tracker.Core.Common.ConfigManager
{
    /// <summary>
    /// The settings the tracker runs with: product names, folders, the server address and
    /// defaults.
    /// </summary>
    public interface IConfigManager
    {
        /// <summary>
        /// Folder name of the product, under the install and the per-user data roots.
        /// </summary>
        string ProductBaseFolder { get; }

        /// <summary>
        /// Name of the product's executable, without extension.
        /// </summary>
        string ProductModuleName { get; }

        PlatformEnum RunningPlatformEnum { get; }

        /// <summary>
        /// Length of a pause, in minutes, when the user pauses without choosing one.
        /// </summary>
        int DefaultPausePeriod { get; }

        /// <summary>
        /// Root folder of the tracker's own data (local database, file db, state files).
        /// </summary>
        string CydaRelDBPathNew { get; }

        /// <summary>
        /// Base address of the tracker server.
        /// </summary>
        string CydaRelApiUrl { get; }

        string LogFilePath { get; }

        string LogFileFullPath { get; }
    }
}
