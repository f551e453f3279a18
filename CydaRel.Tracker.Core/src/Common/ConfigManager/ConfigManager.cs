using System;
using System.IO;
using CydaRel.Tracker.Core.Common.Enums;

namespace CydaRel.Tracker.Core.Common.ConfigManager
{
    /// <summary>
    /// Reads the data path (CYDAREL_DATA_PATH) and the server address (CYDAREL_API_URL) from
    /// environment variables. The data path falls back to a folder under the local application
    /// data; the server address falls back to CydaRelApiUrl in the settings file that ships next
    /// to the program (CydaRel.Tracker.settings.json), and without either it is null.
    /// </summary>
    public class ConfigManager : IConfigManager
    {
        public const string ApiUrlVariable = "CYDAREL_API_URL";
        public const string DataPathVariable = "CYDAREL_DATA_PATH";
        public const string SettingsFileName = "CydaRel.Tracker.settings.json";

        public string ProductBaseFolder => "CydaRelTracker";

        public string ProductModuleName => "CydaRel.Tracker";

        public PlatformEnum RunningPlatformEnum =>
            OperatingSystem.IsWindows() ? PlatformEnum.Windows
            : OperatingSystem.IsMacOS() ? PlatformEnum.Mac
            : PlatformEnum.Linux;

        public int DefaultPausePeriod => 15;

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
