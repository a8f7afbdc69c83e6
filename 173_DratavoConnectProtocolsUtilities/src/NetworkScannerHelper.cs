/*
 * Looks up the MAC address, vendor and host name of local network addresses. The MAC comes from
 * one of three sources: the output of the arp command parsed with a regular expression, the
 * Windows SendARP function, or the Linux /proc/net/arp table. GetArpInfoAsync picks among them and
 * adds the vendor from the shared prefix map and the reverse DNS name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.NetworkInventory;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator
{
    public static class NetworkScannerHelper
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created once, when the class is first used, and shared by every lookup that needs a
        /// vendor name.
        /// </summary>
        public static readonly VendorMap OrgUniqueIdentifierMap = new VendorMap("oui-mac-prefix.txt");

        public static List<NetworkScanResult> GetMacAddress(string ipAddress)
        {
            // Only a parsed address reaches the command line. Anything else becomes an empty
            // argument, so arp -a lists the whole table and every entry in it is returned.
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
            // The whole output is read before the process object is released.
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
        /// Host name, MAC address and vendor of one address. The MAC comes from the system's ARP table: SendARP
        /// (iphlpapi) on Windows when usePInvokeForArp is set, /proc/net/arp on Linux, else "arp -a".
        /// </summary>
        public static Task<NetworkScanResult> GetArpInfoAsync(string ipAddress, bool usePInvokeForArp)
        {
            // Task.Run moves the blocking DNS and ARP work off the caller's thread.
            return Task.Run(() =>
            {
                var result = new NetworkScanResult { Ip = ipAddress, Timestamp = DateTimeOffset.UtcNow, HostName = GetHostName(ipAddress) };
                try
                {
                    // From arp output only the line whose IP equals ipAddress exactly counts. A
                    // failure in any source leaves MacAddress null, and the result is still
                    // returned with its Ip, Timestamp and HostName but no Manufacturer.
                    result.MacAddress = usePInvokeForArp && OperatingSystem.IsWindows() ? SendArp(ipAddress)
                        : File.Exists("/proc/net/arp") ? ReadProcArp(ipAddress)
                        : GetMacAddress(ipAddress).FirstOrDefault(r => r.Ip == ipAddress)?.MacAddress;
                }
                catch (Exception e)
                {
                    Log.Debug("Exception while trying to fetch MAC address for ip " + ipAddress + ": " + e.Message);
                }

                if (!string.IsNullOrEmpty(result.MacAddress))
                {
                    result.Manufacturer = OrgUniqueIdentifierMap.GetVendor(result.MacAddress);
                }
                return result;
            });
        }

        /// <summary>
        /// The IPv4 unicast addresses of this machine's interfaces that are up, loopback left out.
        /// </summary>
        public static IEnumerable<string> GetAllUnicastIpAddresses()
        {
            // Distinct removes an address reported by more than one interface.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Returns 0 on success; the MAC is written into macAddr and physicalAddrLen is set to its
        /// length.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(uint destIp, uint srcIp, byte[] macAddr, ref int physicalAddrLen);

        private static string SendArp(string ipAddress)
        {
            var mac = new byte[6];
            var length = mac.Length;
            // The address bytes are read in their network order into the uint, the layout SendARP
            // expects; a source of 0 leaves the choice of interface to the system.
            var destination = BitConverter.ToUInt32(IPAddress.Parse(ipAddress).GetAddressBytes(), 0);
            // Formats as lower-case hex pairs joined by dashes, e.g. aa-bb-cc-dd-ee-ff, the same
            // dash form ReadProcArp returns; null on any error code.
            return SendARP(destination, 0, mac, ref length) == 0 ? string.Join("-", mac.Take(length).Select(b => b.ToString("x2"))) : null;
        }

        private static string ReadProcArp(string ipAddress)
        {
            // Columns: IP address, HW type, Flags, HW address, Mask, Device; flags 0x0 is an incomplete entry.
            var fields = File.ReadLines("/proc/net/arp").Skip(1)
                .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .FirstOrDefault(f => f.Length >= 4 && f[0] == ipAddress && f[2] != "0x0");
            // Null when there is no complete entry for the address; otherwise colons become
            // dashes, e.g. aa:bb:cc:dd:ee:ff gives aa-bb-cc-dd-ee-ff.
            return fields?[3].Replace(':', '-');
        }

        /// <summary>
        /// Reverse DNS lookup; any failure is logged at debug level and gives an empty string
        /// instead of an exception.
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
