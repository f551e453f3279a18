using System.IO;
using System.Runtime.InteropServices;

namespace GallaVik.ExternalCommands
{
    /// <summary>
    /// Finds an external command the way the configuration describes (VPXFilePath, MUXFilePath).
    /// </summary>
    internal static class ExternalCommandPath
    {
        /// <summary>
        /// A configured path is used as given. Otherwise the command is looked for in the current
        /// working directory, then in the folder above it, and last left to the system's PATH.
        /// </summary>
        public static string Resolve(string configuredPath, string commandName)
        {
            if (!string.IsNullOrWhiteSpace(configuredPath))
            {
                return configuredPath;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                commandName += ".exe";
            }

            string workingDirectory = Directory.GetCurrentDirectory();
            string candidate = Path.Combine(workingDirectory, commandName);
            if (File.Exists(candidate))
            {
                return candidate;
            }

            string parent = Path.GetDirectoryName(workingDirectory);
            if (parent != null && File.Exists(Path.Combine(parent, commandName)))
            {
                return Path.Combine(parent, commandName);
            }

            return commandName;
        }
    }
}
