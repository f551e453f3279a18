/*
 * Resolves environment values and folder paths for macOS: the literal key "%localappdata%" yields
 * an empty string, and other keys are expanded through the environment. ApplicationData maps to
 * the Application Support folder under HOME, named after the bundle and ending in a slash. Other
 * enum values are cast directly to Environment.SpecialFolder, so their numeric values must match.
 */
using System;
using Foundation;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;

namespace CydaRel.Tracker.Mac.Forms.Common
{
    public class MacNativeEnvironmentWrapper : INativeEnvironmentWrapper
    {
        public string GetEnvironmentValue(string key)
        {
            if (key == "%localappdata%") return string.Empty;
            return Environment.ExpandEnvironmentVariables(key);
        }

        public string GetFolderPath(EnvironmentSpecialFolderEnum folderKey)
        {
            if (folderKey == EnvironmentSpecialFolderEnum.ApplicationData)
            {
                var applicationName = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleName").ToString();
                return Environment.GetEnvironmentVariable("HOME") + "/Library/Application Support/" + applicationName + "/";
            }
            return Environment.GetFolderPath((Environment.SpecialFolder)folderKey);
        }

        public string UserName => Environment.UserName;
        /// <summary>
        /// These identity strings join the user name with the machine name or the domain name.
        /// </summary>
        public string UserDomainName => Environment.UserName + "@" + Environment.MachineName;
        public string UserUniqueName => Environment.UserName + "@" + Environment.UserDomainName;
        public string UserPrincipalName => Environment.UserName + "@" + Environment.UserDomainName;
    }
}
