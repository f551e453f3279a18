using System;
using System.IO;
using CydaRel.Tracker.Core.Common.Enums;

namespace CydaRel.Tracker.Core.Common.ConfigManager
{
    /// <summary>
    /// Reads the settings from environment variables named CYDAREL_*, each falling back to a
    /// default. The server address falls back to CydaRelApiUrl in the settings file that ships
    /// next to the program (CydaRel.Tracker.settings.json); without either it is null.
    /// </summary>
    public class ConfigManager : IConfigManager
    {
        public const string ApiUrlVariable = "CYDAREL_API_URL";
        public const string DataPathVariable = "CYDAREL_DATA_PATH";
        public const string ProductBaseFolderVariable = "CYDAREL_PRODUCT_BASE_FOLDER";
        public const string ProductModuleNameVariable = "CYDAREL_PRODUCT_MODULE_NAME";
        public const string DefaultPausePeriodVariable = "CYDAREL_DEFAULT_PAUSE_PERIOD";
        public const string SettingsFileName = "CydaRel.Tracker.settings.json";

        public string ProductBaseFolder => Setting(ProductBaseFolderVariable) ?? "CydaRelTracker";

        public string ProductModuleName => Setting(ProductModuleNameVariable) ?? "CydaRel.Tracker";

        public PlatformEnum RunningPlatformEnum =>
            OperatingSystem.IsWindows() ? PlatformEnum.Windows
            : OperatingSystem.IsMacOS() ? PlatformEnum.Mac
            : PlatformEnum.Linux;

        public int DefaultPausePeriod =>
            int.TryParse(Setting(DefaultPausePeriodVariable), out var minutes) && minutes > 0 ? minutes : 15;

        public string CydaRelDBPathNew => Setting(DataPathVariable)
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), ProductBaseFolder);

        public string CydaRelApiUrl => Setting(ApiUrlVariable) ?? FileSetting(nameof(CydaRelApiUrl));

        public string LogFilePath => Path.Combine(CydaRelDBPathNew, "Logs");

        public string LogFileFullPath => Path.Combine(LogFilePath, ProductModuleName + ".log");

        private static string FileSetting(string name)
        {
            var path = Path.Combine(AppContext.BaseDirectory, SettingsFileName);
            var value = File.Exists(path) ? Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path)).Value<string>(name) : null;
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        private static string Setting(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }
}
