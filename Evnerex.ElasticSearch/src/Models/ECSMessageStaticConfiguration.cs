/*
 * Gathers process-wide facts once, for reuse in every log message: the entry assembly's name and
 * version, OS family, description and architecture, user and machine names, and the host's IP
 * addresses. InitWithDefault fills these values and must be called before the object is passed to
 * ECSMessage. It leaves ServiceEnvironment unset; the appender assigns that from configuration.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Evnerex.ElasticSearch.Models
{
    // This object is useful for static log data and performance
    public class ECSMessageStaticConfiguration
    {
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string OSPlatform { get; set; }
        public string OSName { get; set; }
        public string Architecture { get; set; }
        public string UserDomain { get; set; }
        public string UserName { get; set; }
        public string HostName { get; set; }
        public string MachineName { get; set; }
        public List<string> IPAddresses { get; private set; }
        public string ServiceEnvironment { get; set; }

        public void InitWithDefault()
        {
            IPAddresses = new List<string>();

            AssemblyName assemblyName = Assembly.GetEntryAssembly().GetName();
            AppName = assemblyName.Name;
            AppVersion = assemblyName.Version.ToString();

            // The platforms are checked in this order, and any other platform is reported as
            // "(unknown)".
            if (RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                OSPlatform = "windows";
            else if (RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
                OSPlatform = "linux";
            else if (RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
                OSPlatform = "osx";
            else
                OSPlatform = "(unknown)";

            OSName = RuntimeInformation.OSDescription;
            Architecture = RuntimeInformation.OSArchitecture.ToString();

            UserDomain = System.Environment.UserDomainName;
            UserName = System.Environment.UserName;
            MachineName = System.Environment.MachineName;
            // Both the DNS host name and Environment.MachineName are kept: the first goes to
            // client.domain, the second to host.hostname.
            HostName = Dns.GetHostName();
            foreach (var ip in Dns.GetHostEntry(HostName).AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork || ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    IPAddresses.Add(Convert.ToString(ip));
                }
            }
        }
    }
}
