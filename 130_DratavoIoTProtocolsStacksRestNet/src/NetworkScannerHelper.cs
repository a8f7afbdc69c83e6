using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using Dratavo.IoT.NetStandardCommon.Logging;
using Dratavo.IoT.NetStandardCommon.NetworkInventory;

namespace Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator
{
    public static class NetworkScannerHelper
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Loaded once per process from a file looked up relative to the working directory.
        /// </summary>
        public static readonly VendorMap OrgUniqueIdentifierMap = new VendorMap("oui-mac-prefix.txt");

        public static List<NetworkScanResult> GetMacAddress(string ipAddress)
        {
            // The IP is re-rendered through IPAddress before it goes on the command line. An
            // unparsable value becomes empty, giving "arp -a" with no address, which lists the
            // whole table.
            var safeAddress = IPAddress.TryParse(ipAddress, out var parsedAddress) ? parsedAddress.ToString() : string.Empty;
            var process = new Process
            {
                StartInfo =
                {
                    FileName = "arp",
                    Arguments = "-a " + safeAddress,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            process.Start();
            var pipeLineString = process?.StandardOutput.ReadToEnd();
            process.Close();

            var candidatesResult = new List<NetworkScanResult>();
            const string macIpPairLinePattern = @"(?<ip>([0-9]{1,3}\.?){4})\s*(?<mac>([a-f0-9]{2}-?){6})";
            foreach (Match match in Regex.Matches(pipeLineString, macIpPairLinePattern, RegexOptions.IgnoreCase))
            {
                candidatesResult.Add(new NetworkScanResult
                {
                    MacAddress = match.Groups["mac"].Value,
                    Ip = match.Groups["ip"].Value,
                    HostName = GetHostName(ipAddress)
                });
            }

            return candidatesResult;
        }

        /// <summary>
        /// Returns an empty string instead of throwing when the lookup fails.
        /// </summary>
        public static string GetHostName(string ipAddress)
        {
            try
            {
                return Dns.GetHostEntry(ipAddress).HostName;
            }
            catch (Exception e)
            {
                Log.Debug("Exception while trying to fetch hostname for ip " + ipAddress + ": " + e.Message);
            }

            return "";
        }
    }
}
