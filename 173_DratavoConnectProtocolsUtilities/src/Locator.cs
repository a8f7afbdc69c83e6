/*
 * Finds device addresses on the local network in several independent ways: a UDP broadcast query
 * on each local IPv4 address, a multicast XML probe, a public bridge discovery web service, and a
 * ping sweep of the gateway's subnet. The sweep's ARP results are filtered by MAC address or by
 * words of the manufacturer name. The sweep and the background search both start from
 * GetGatewayAddress, which relies on ValidateIPv4. CreateMacsHashSet and CreateTagsHashSet turn
 * the filter strings into the lower-case forms the sweep compares against.
 * StartLocateNetworkDevicesProcess only starts a NetworkScannerProcessor and returns it, leaving
 * the results to its callback.
 */
using System.Net.NetworkInformation;
using System.Numerics;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.NetworkInventory;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Ping;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Transport;
using System.Xml.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator
{
    public class Locator
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        #region Locate Sato Printers

        /// <summary>
        /// Broadcasts a query from every local IPv4 address and collects the IP of each replier.
        /// Receive blocks up to timeout milliseconds per reply; when no more replies come it
        /// throws, the exception is logged and the addresses gathered so far are kept. A device
        /// heard on two interfaces is listed twice.
        /// </summary>
        public static List<string> LocateSatoPrinters(int timeout, int maxPrinters = 10000)
        {
            var addresses = new List<string>();
            var hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            var serverPort = 19541;

            foreach (var hostEntryAddress in hostEntry.AddressList)
            {
                if (hostEntryAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    UdpClient udpClient = null;
                    try
                    {
                        // Port 0 lets the system pick a free local port; binding to this one
                        // address sends the broadcast from it.
                        var clientEndPoint = new IPEndPoint(hostEntryAddress, 0);
                        udpClient = new UdpClient(clientEndPoint)
                        {
                            Client =
                            {
                                SendTimeout = timeout,
                                ReceiveTimeout = timeout
                            }
                        };
                        var sendBytes = new [] {(byte)1, (byte)76, (byte)65 };
                        udpClient.Send(sendBytes, sendBytes.Length, new IPEndPoint(IPAddress.Broadcast, serverPort));
                        // Ends after maxPrinters replies or, when fewer devices answer, by the
                        // receive timeout exception.
                        for (var i = 0; i < maxPrinters; i++)
                        {
                            // clientEndPoint is overwritten with the sender of each reply.
                            var receiveBytes = udpClient.Receive(ref clientEndPoint);
                            // The reply is read at fixed offsets: bytes 1 to 6 as the MAC, bytes 8
                            // to 11 as the IP, 32 bytes from offset 23 as the alias with NULs
                            // removed, and byte 56 as the DHCP flag. The hex is not zero-padded,
                            // so 0x0A prints as A. A reply shorter than 57 bytes throws and ends
                            // the loop for that address.
                            var macAdr = $"{receiveBytes[1].ToString("X")}:{receiveBytes[2].ToString("X")}:{receiveBytes[3].ToString("X")}:{receiveBytes[4].ToString("X")}:{receiveBytes[5].ToString("X")}:{receiveBytes[6].ToString("X")}";
                            var ip = $"{receiveBytes[8]}.{receiveBytes[9]}.{receiveBytes[10]}.{receiveBytes[11]}";
                            var alias = Encoding.ASCII.GetString(receiveBytes, 23, 32).Replace("\0", string.Empty);
                            var dhcp = receiveBytes[56] == 1;
                            addresses.Add(ip);
                            Log.Debug($"{i}: From {clientEndPoint.Address} received: {alias}; {ip}; {macAdr}; using dhcp {dhcp} ");
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e.ToString());
                    }
                    finally
                    {
                        udpClient?.Close();
                    }
                }
            }

            return addresses;
        }

        #endregion

        #region Locate Hikvision and Zebra devices

        /// <summary>
        /// Hikvision SADP discovery: an XML inquiry probe multicast to 239.255.255.250:37020; each
        /// ProbeMatch reply gives the device's IPv4Address.
        /// </summary>
        public static async Task<List<string>> LocateHikvisionDevicesAsync(int timeoutSeconds)
        {
            Log.Info("Search for Hikvision devices");
            var multicaster = new UdpMulticaster("Hikvision SADP", "239.255.255.250", 37020);
            var responses = await multicaster.SendMulticastAsync(timeoutSeconds, SadpProbe()).ConfigureAwait(false);
            var addresses = new HashSet<string>();
            foreach (var response in responses)
            {
                try
                {
                    var reply = XDocument.Parse(Encoding.UTF8.GetString(response.Buffer));
                    var ip = reply.Descendants().FirstOrDefault(e => e.Name.LocalName == "IPv4Address")?.Value;
                    // The address inside the reply is preferred, and a missing or invalid one
                    // falls back to the sender's address; the set drops devices that answer more
                    // than once.
                    addresses.Add(ValidateIPv4(ip) ? ip : response.RemoteEndPoint.Address.ToString());
                }
                catch (Exception e)
                {
                    // Replies that are not well-formed XML are skipped without ending the search.
                    Log.Debug($"Ignoring SADP reply from {response.RemoteEndPoint}: {e.Message}");
                }
            }

            return addresses.ToList();
        }

        /// <summary>
        /// Yields a single probe; the GUID in it is new on each call.
        /// </summary>
        private static async IAsyncEnumerable<byte[]> SadpProbe()
        {
            yield return Encoding.UTF8.GetBytes($"<?xml version=\"1.0\" encoding=\"utf-8\"?><Probe><Uuid>{Guid.NewGuid().ToString().ToUpper()}</Uuid><Types>inquiry</Types></Probe>");
        }

        /// <summary>
        /// Zebra printers in the ranges (or the gateway's /24) answering the Zebra UDP discovery, as ip:9100.
        /// </summary>
        public static Task<List<string>> LocateZebraTcpDevicesAsync(string ipRanges, int timeoutMs)
        {
            return ZebraUdpScanner.DiscoverAsync(ipRanges, timeoutMs);
        }

        #endregion

        #region Locate Hue Phillips Bridges

        /// <summary>
        /// Queries the public discovery service and returns the internal IP of each bridge it
        /// lists.
        /// </summary>
        public static async Task<List<string>> LocateHuePhillipsBridgesAsync(TimeSpan timeout)
        {
            // HttpClient.Timeout does not accept zero or a negative value; this check throws
            // ArgumentException before that happens.
            if (timeout <= TimeSpan.Zero)
            {
                throw new ArgumentException("Timeout value must be greater than zero.");
            }

            Log.Info("Search for Hue Philips bridges");
            using (var httpClient = new HttpClient { Timeout = timeout })
            {
                // Network failures, timeouts and non-success status codes raise exceptions from
                // GetStringAsync that this method does not catch.
                var response = await httpClient.GetStringAsync("https://discovery.meethue.com").ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(response))
                {
                    Log.Error("No Hue Phillips bridges are found");
                    // Callers get null, not an empty list, both for a blank response and for JSON
                    // that fails to parse.
                    return null;
                }

                try
                {
                    return JsonConvert.DeserializeObject<BridgeResponse[]>(response).Select(item => item.InternalIpAddress).ToList();
                }
                catch (Exception e)
                {
                    Log.Error(e.ToString());
                }
                return null;
            }
        }

        internal class BridgeResponse
        {
            public string Id { get; set; }
            public string InternalIpAddress { get; set; }
        }

        #endregion

        #region Locate Devices by Mac Address

        /// <summary>
        /// This methods does the following:
        /// 1. Gets all NetworkInterfaces from NetworkInterface.GetAllNetworkInterfaces();
        /// 2. Fetches local network gateway address from NetworkInterface.GetAllNetworkInterfaces() result;
        /// 3. Pings all addresses 1-254 for the local network;
        /// 3. Gets the network info after the pings has returned;
        /// 4. Compares requested MacAddresses with network info from ping and adds matches to the resultIpAddresses;
        /// 5. Compares tags from input with devices manufactures ("input tag" will be contained in "manufacturer name")
        /// 6. Returns resultIpAddresses.
        /// </summary>
        public static List<string> LocateNamedDevices(string macsStr, string tagsStr, bool usePInvokeForArp, int timeout = 5000)
        {
            // Both filters are optional: a blank string gives null and that kind of matching is
            // skipped. With both blank, the scan still runs and returns nothing.
            var macs = CreateMacsHashSet(macsStr);
            var tags = CreateTagsHashSet(tagsStr);

            // Only the first three octets of the gateway are used, so the sweep assumes a /24
            // network. Without an IPv4 gateway nothing is scanned.
            var gatewayIp = GetGatewayAddress();
            if (gatewayIp == null)
            {
                Log.Error("IPv4 gateway address is not found");
                return new List<string>();
            }

            var ipElements = gatewayIp.Split('.');

            var hosts = Enumerable.Range(1, 254).Select(i => $"{ipElements[0]}.{ipElements[1]}.{ipElements[2]}.{i}").ToList();
            // Each ping gets a tenth of the total timeout, e.g. 500 ms for the default 5000; the ARP
            // lookup of every answering host gives its MAC address and vendor.
            var networkScanner = new ConcurrentPingNetworkScanner(hosts, timeout / 10, hosts.Count, usePInvokeForArp);
            // RunScanAsync is waited on synchronously, blocking this thread for the whole scan.
            // Entries without a MAC are dropped and only the first entry per lower-cased MAC is
            // kept, e.g. two results for aa-bb-cc-dd-ee-ff leave one.
            var networkInfo = networkScanner.RunScanAsync().GetAwaiter().GetResult()
                .Where(r => !string.IsNullOrEmpty(r.MacAddress))
                .GroupBy(r => r.MacAddress.ToLower())
                .ToDictionary(g => g.Key, g => g.First());

            var resultIpAddresses = new HashSet<string>();
            if (macs != null)
            {
                // locate using MAC addresses
                foreach (var macAddress in macs)
                {
                    // Keys are lower-cased MACs as the ARP lookup formats them, so a requested MAC
                    // must match that form, dashes included.
                    if (networkInfo.TryGetValue(macAddress, out var networkData))
                    {
                        resultIpAddresses.Add(networkData.Ip);
                    }
                }
            }

            if (tags != null)
            {
                // locate using manufacturers (tags)
                foreach (var networkData in networkInfo)
                {
                    if (string.IsNullOrWhiteSpace(networkData.Value.Manufacturer))
                    {
                        continue;
                    }

                    // Manufacturer names are compared as lower-case whole words: for "Example
                    // Devices Inc" the tag "devices" matches, but "dev" does not.
                    var manufacturerTokens = networkData.Value.Manufacturer.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var manufacturerToken in manufacturerTokens)
                    {
                        if (!tags.Contains(manufacturerToken))
                        {
                            continue;
                        }

                        resultIpAddresses.Add(networkData.Value.Ip);
                    }
                }
            }

            return resultIpAddresses.ToList();
        }

        /// <summary>
        /// Returns null for a blank string. Colons become dashes and everything is lower-cased, so
        /// "AA:BB:CC:DD:EE:FF" is stored as "aa-bb-cc-dd-ee-ff". An entry is kept only if, with
        /// dashes removed, it parses as a hexadecimal number, which limits it to hex digits and at
        /// most 16 of them; the stored value keeps its dashes.
        /// </summary>
        public static HashSet<string> CreateMacsHashSet(string macs)
        {
            if (string.IsNullOrWhiteSpace(macs))
            {
                Log.Error("list of MAC addresses is empty");
                return null;
            }

            if (macs.Contains(":"))
            {
                macs = macs.Replace(":", "-");
            }

            var addresses = macs.ToLower().Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var macsHashSet = new HashSet<string>();
            foreach (var address in addresses)
            {
                var candidate = address.Replace("-", string.Empty);
                if (!string.IsNullOrWhiteSpace(candidate) && ulong.TryParse(candidate, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
                {
                    macsHashSet.Add(address);
                }
            }

            return macsHashSet;
        }

        /// <summary>
        /// Returns null for a blank string; otherwise the lower-cased words split on commas and
        /// spaces, with duplicates collapsed.
        /// </summary>
        public static HashSet<string> CreateTagsHashSet(string tags)
        {
            if (string.IsNullOrWhiteSpace(tags))
            {
                Log.Error("list of tags is empty");
                return null;
            }

            var tagsStr = tags.ToLower().Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var tagsHashSet = new HashSet<string>();
            foreach (var tagItem in tagsStr)
            {
                tagsHashSet.Add(tagItem);
            }

            return tagsHashSet;
        }

        /// <summary>
        /// Returns as soon as the search is started, and results arrive through onFinished. The
        /// gateway address is used only when inputRange yields no ranges.
        /// </summary>
        public static NetworkScannerProcessor StartLocateNetworkDevicesProcess(string searchId, string inputRange,
            int timeoutMSec, int pingTimeoutMSec, int parallelSearchCount,
            Func<ConcurrentDictionary<string, NetworkScanResult>, Task> onFinished, bool usePInvokeForArp)
        {
            var networkScanner = new NetworkScannerProcessor(searchId);
            var gatewayIp = GetGatewayAddress();
            networkScanner.StartScanning(inputRange, timeoutMSec, pingTimeoutMSec, parallelSearchCount, gatewayIp, onFinished, usePInvokeForArp);

            return networkScanner;
        }

        /// <summary>
        /// Looks at every interface that is up and takes the first IPv4 gateway of each. Since the
        /// break only leaves the inner loop, the last such interface decides the result; null when
        /// none has one.
        /// </summary>
        public static string GetGatewayAddress()
        {
            string candidate = null;
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                var gateways = networkInterface.GetIPProperties().GatewayAddresses; 
                foreach (var gateway in gateways)
                {
                    var gatewayIp = gateway?.Address?.ToString();
                    if (!ValidateIPv4(gatewayIp))
                    {
                        continue;
                    }

                    candidate = gatewayIp;
                    break;
                }
            }

            return candidate;
        }

        public static bool ValidateIPv4(string ipString)
        {
            if (string.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            var splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            return splitValues.All(r => byte.TryParse(r, out var _));
        }

        #endregion
    }
}
