/*
 * Gathers machine identity (the host name with its domain, the IPv4 addresses, and the admin
 * utility's file version) and keeps it in MachineConfig.ini beside the executing assembly.
 * UpdateServerInfo reads that file and compares the stored DNS, IP and VERSION values with the
 * live ones. It calls CloudLinkAgentSetup.UpdateServerInfo only when something differs or UPDATE
 * is missing or 0. Afterwards it rewrites the file with current values and UPDATE=1.
 * WriteDefaultIniFile writes UPDATE=0, which makes the next UpdateServerInfo call send the update.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Newtonsoft.Json;
using Dratavo.CloudLinkAgent.NetCore;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Net.Sockets;
using System.Linq;

namespace Dratavo.CloudLink.Common
{
    /// <summary>
    /// Representing the environment utils
    /// </summary>
    public static class EnvironmentUtils
    {
        const int MaxRetries = 3;
        const int DelayBetweenRetries = 5000; // 5 seconds

        /// <summary>
        /// Gets the fqdn of the machine
        /// </summary>
        /// <returns>The fqdn</returns>
        public static string GetFqdn()
        {
            // DomainName is the machine's DNS domain and may be empty.
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();
            // With domain "corp.example", host "srv01" becomes "srv01.corp.example", while
            // "srv01.corp.example" is returned unchanged. With an empty domain the name only gains
            // a trailing dot, unless it already ends with one.
            domainName = "." + domainName;
            if (!hostName.EndsWith(domainName))  // if hostname does not already include domain name
            {
                hostName += domainName;   // add the domain name part
            }
            return hostName;
        }

        /// <summary>
        /// Gets the host IPs of the machine
        /// </summary>
        /// <returns>The host ip addresses</returns>
        public static string GetHostIps()
        {
            List<string> allIps = new List<string>();
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Check if the network interface type is Ethernet or Wi-Fi
                if (item.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                    item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    // Only IPv4 unicast addresses are taken; IPv6 addresses and other interface
                    // types, such as loopback, are left out.
                    allIps.AddRange(item.GetIPProperties().UnicastAddresses
                                                     .Where(ip => ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                                     .Select(ip => ip.Address.ToString()));
                }
            }
            // Addresses are joined with "|", for example "A|B". With no matching interface the
            // result is an empty string.
            return string.Join("|", allIps);
        }

        public static Dictionary<string, bool> UpdateServerInfo(List<CloudLinkServerInfoUpdateRequest> cloudLinkServerInfoUpdateRequests, bool triggeredFromAdminUtilityOperations = false)
        {
            // Each call rereads MachineConfig.ini from the executing assembly's folder. A missing
            // file makes Build throw, because AddIniFile is not marked optional.
            IConfiguration machineConfig = GetIniConfigurationProvider();
            // The stored DNS value is compared as one whole string with the current FQDN.
            bool isDNSchanged = !(machineConfig["MachineConfig:DNS"] == EnvironmentUtils.GetFqdn());
            // A missing IP key passes null into HostIpChanged, where Split throws
            // NullReferenceException.
            var (ipsChanged, refreshedIPs) = HostIpChanged(machineConfig["MachineConfig:IP"]);
            // Any one of these triggers the update: changed DNS, a changed IP set, a VERSION that
            // differs from the admin utility's file version, or UPDATE being empty, absent or "0".
            // A VERSION written with the .BuildDeployment suffix always differs from
            // GetAgentVersion, so it always triggers here.
            if (isDNSchanged || ipsChanged ||
                                !string.Equals(machineConfig["MachineConfig:VERSION"], EnvironmentUtils.GetAgentVersion())
                                || string.IsNullOrEmpty(machineConfig["MachineConfig:UPDATE"])
                                || machineConfig["MachineConfig:UPDATE"] == "0")
            {
                // With no requests nothing is sent and the file is left as it is, so the same
                // condition holds on later calls.
                if (cloudLinkServerInfoUpdateRequests != null && cloudLinkServerInfoUpdateRequests.Any())
                {
                    // Result blocks the calling thread until the asynchronous setup call finishes,
                    // and an exception from it arrives wrapped in AggregateException.
                    Dictionary<string, bool> servers = CloudLinkAgentSetup.UpdateServerInfo(cloudLinkServerInfoUpdateRequests).Result; // Call on every startup
                    // The file is rewritten only after the call returns, so a failing call leaves
                    // the file unchanged and the next call tries again.
                    EnvironmentUtils.WriteIniFile(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), false);
                    return servers;
                }
            }
            // null means no update was sent, either because nothing changed or because no requests
            // were given.
            return null;
        }

        public static string GetAgentVersion()
        {
            // The agent version is the file version of CloudLinkAdminUtility.dll in the same
            // folder, not of the executing assembly. GetVersionInfo throws FileNotFoundException
            // if that file is absent.
            var cloudLinkClientConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CloudLinkAdminUtility.dll");
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(cloudLinkClientConfigFilePath);
            // Get the version number
            return versionInfo.FileVersion;
        }

        public static IConfiguration GetIniConfigurationProvider()
        {
            var iniFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MachineConfig.ini");
            var configBuilder = new ConfigurationBuilder().AddIniFile(iniFilePath);
            return configBuilder.Build();
        }


        /// <summary>
        /// installedPath lets this writer target any folder, while WriteDefaultIniFile always uses
        /// the executing assembly's folder.
        /// </summary>
        public static void WriteIniFile(string installedPath, bool viaDeployment)
        {
            var cloudLinkClientConfigFilePath = Path.Combine(installedPath, "CloudLinkAdminUtility.dll");
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(cloudLinkClientConfigFilePath);
            // Get the version number
            string version = versionInfo.FileVersion;

            // One string with embedded "\n" breaks is written, producing a [MachineConfig] section
            // with the following entries. DNS holds MachineName||FQDN and IP the "|"-joined list.
            // VERSION gets a .BuildDeployment suffix when viaDeployment is true, and UPDATE is set
            // to 1.
            File.WriteAllLines(Path.Combine(installedPath, "MachineConfig.ini"), new string[] { $"[MachineConfig]\nDNS={string.Join("||", new string[] { Environment.MachineName, EnvironmentUtils.GetFqdn() })}\nIP={EnvironmentUtils.GetHostIps()}\nVERSION={(viaDeployment ? version + ".BuildDeployment" : version)}\nUPDATE=1" });
        }

        public static void WriteDefaultIniFile()
        {
            var cloudLinkClientConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CloudLinkAdminUtility.dll");
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(cloudLinkClientConfigFilePath);
            // Get the version number
            string version = versionInfo.FileVersion;

            // Same layout as WriteIniFile, but with no version suffix and UPDATE=0, which
            // UpdateServerInfo treats as needing an update.
            File.WriteAllLines(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MachineConfig.ini"), new string[] { $"[MachineConfig]\nDNS={string.Join("||", new string[] { Environment.MachineName, EnvironmentUtils.GetFqdn() })}\nIP={EnvironmentUtils.GetHostIps()}\nVERSION={version}\nUPDATE=0" });
        }

        private static (bool, string) HostIpChanged(string hostIps)
        {
            // Both sides are compared as sets, so order and duplicates do not matter: stored "A|B"
            // against current "B|A" counts as unchanged, while "A" against "A|B" counts as
            // changed. An empty string splits into one empty entry, so empty against empty is
            // unchanged.
            var existingIps = new List<string>(hostIps.Split('|'));
            var newIps = GetHostIps().Split('|').ToList();
            bool ipsChanged = existingIps.ToHashSet().SetEquals(newIps) == false;
            var refreshedIPs = String.Join("|", newIps);
            return (ipsChanged, refreshedIPs);
        }
    }
}
