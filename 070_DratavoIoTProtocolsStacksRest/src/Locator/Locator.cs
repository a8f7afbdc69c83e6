using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Locator
{
    public class Locator
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [SuppressMessage("Microsoft.Design", "CA1031",
            Justification = "Reviewed. This locator based on catching all exceptions")]
        public static List<string> LocateSatoPrinters(int timeout, int maxPrinters = 10000)
        {
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            const int RemotePort = 19541;
            UdpClient udpClient = null;
            List<string> printerAddresses = new List<string>();

            foreach (IPAddress ipAddress in hostEntry.AddressList)
            {
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    try
                    {
                        IPEndPoint localEp = new IPEndPoint(ipAddress, 0);
                        // Port 0 lets the OS pick a local port. The timeout, in milliseconds, also
                        // bounds Receive, so a quiet network ends the loop below with an
                        // exception.
                        udpClient = new UdpClient(localEp) { Client = { SendTimeout = timeout, ReceiveTimeout = timeout } };
                        byte[] sendBytes1 = { 0x01, 0x4C, 0x41 };
                        udpClient.Send(sendBytes1, sendBytes1.Length, new IPEndPoint(IPAddress.Broadcast, RemotePort));

                        for (int i = 0; i < maxPrinters; i++)
                        {
                            // Receive overwrites localEp with the sender's endpoint, so the log
                            // line names the replying device.
                            byte[] receivedBytes = udpClient.Receive(ref localEp);
                            // Bytes are printed in hex without padding, so 0x0A gives "A", not
                            // "0A". A reply must hold at least 57 bytes, or indexing throws and
                            // ends this address's loop.
                            string mac = receivedBytes[1].ToString("X") + ":" + receivedBytes[2].ToString("X") + ":" + receivedBytes[3].ToString("X") + ":" + receivedBytes[4].ToString("X") + ":" + receivedBytes[5].ToString("X") + ":" + receivedBytes[6].ToString("X");
                            string deviceAddress = string.Format("{0}.{1}.{2}.{3}", receivedBytes[8], receivedBytes[9], receivedBytes[10], receivedBytes[11]);
                            string label = Encoding.ASCII.GetString(receivedBytes, 23, 32).Replace("\0", string.Empty);
                            bool dhcp = receivedBytes[56] == 1;

                            printerAddresses.Add(deviceAddress);
                            Log.Debug(String.Format(
                                "{0}: From {1} received: {2}; {3}; {4}; using dhcp {5} ", i, localEp.Address,
                                label, deviceAddress, mac, dhcp));
                        }

                        continue;
                    }
                    catch (Exception e)
                    {
                        // A receive timeout normally lands here. Addresses gathered before it stay
                        // in the list.
                        Log.Error(e);
                    }
                    finally
                    {
                        // Runs for every address, whether the loop ended on the cap or by an
                        // exception.
                        udpClient?.Close();
                    }
                }
            }

            return printerAddresses;
        }

        /// <summary>
        /// Returns null, not an empty list, when the body is blank or cannot be parsed. HTTP and
        /// timeout failures from GetStringAsync propagate to the caller.
        /// </summary>
        public static async Task<List<string>> LocateHuePhillipsBridgesAsync(TimeSpan timeout)
        {
            if (timeout <= TimeSpan.Zero)
            {
                throw new ArgumentException("Timeout value must be greater than zero.");
            }

            Log.Info("Search for Hue Philips bridges");
            using (var client = new HttpClient { Timeout = timeout })
            {
                string result = await client.GetStringAsync("https://discovery.meethue.com").ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(result))
                {
                    Log.Error("No Hue Phillips bridges are found");
                    return null;
                }

                try
                {
                    return JsonConvert.DeserializeObject<BridgeResponse[]>(result).Select(item => item.InternalIpAddress).ToList();
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }

                return null;
            }
        }

        /// <summary>
        /// Pings every host of the gateway's /24 network, blocks for timeout ms, then selects
        /// entries by MAC or by a manufacturer word matching a tag. Each ping gets a tenth of the
        /// timeout, e.g. 5000 → 500 ms.
        /// </summary>
        public static List<string> LocateNamedDevices(string macsStr, string tagsStr, int timeout = 5000)
        {
            var macs = CreateMacsHashSet(macsStr);
            var tags = CreateTagsHashSet(tagsStr);
            string gatewayAddress = GetGatewayAddress();
            if (gatewayAddress == null)
            {
                Log.Error("IPv4 gateway address is not found");
                return new List<string>();
            }

            string[] ipFields = gatewayAddress.Split('.');
            var networkScanner = new NetworkScanner();
            for (int i = 1; i < 255; i++)
            {
                networkScanner.Ping($"{ipFields[0]}.{ipFields[1]}.{ipFields[2]}.{i}", timeout / 10);
            }

            Thread.Sleep(timeout);
            var ipAddrs = new HashSet<string>();
            if (macs != null)
            {
                foreach (string item in macs)
                {
                    // Lookup uses the MACs as normalized by CreateMacsHashSet: lowercase and
                    // dash-separated.
                    if (networkScanner.NetworkInfo.TryGetValue(item, out NetworkScanner.ArpEntity ret))
                    {
                        ipAddrs.Add(ret.Ip);
                    }
                }
            }

            // With no tags only MAC matches are returned. When both inputs are blank the result is
            // empty.
            if (tags == null)
            {
                return ipAddrs.ToList();
            }

            foreach (KeyValuePair<string, NetworkScanner.ArpEntity> item in networkScanner.NetworkInfo)
            {
                if (!string.IsNullOrWhiteSpace(item.Value.Manufacturer))
                {
                    // Lowercased whole words are matched against the lowercased tags: "Philips
                    // Lighting" matches "philips", but not "phil".
                    foreach (string field in item.Value.Manufacturer.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (tags.Contains(field))
                        {
                            ipAddrs.Add(item.Value.Ip);
                        }   
                    }
                }
            }

            return ipAddrs.ToList();
        }

        /// <summary>
        /// Returns null for blank input, meaning no MAC filter; otherwise a set that may be empty.
        /// "AA:BB:CC:DD:EE:FF" is stored as "aa-bb-cc-dd-ee-ff".
        /// </summary>
        public static HashSet<string> CreateMacsHashSet(string macs)
        {
            if (string.IsNullOrWhiteSpace(macs))
            {
                Log.Error("list of MAC addresses is empty");
                return null;
            }

            // Colons become dashes so both notations yield the same key.
            if (macs.Contains(":"))
            {
                macs = macs.Replace(":", "-");
            }

            string[] items = macs.ToLower().Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var macsSet = new HashSet<string>();
            foreach (string item in items)
            {
                var formattedMac = item.Replace("-", string.Empty);
                // An entry is kept only if it is hex once dashes are removed; ulong allows at most
                // 16 digits.
                if (!string.IsNullOrWhiteSpace(formattedMac) && ulong.TryParse(formattedMac, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong _))
                {
                    macsSet.Add(item);
                }
            }

            return macsSet;
        }

        /// <summary>
        /// Returns null for blank input, meaning no tag filter.
        /// </summary>
        public static HashSet<string> CreateTagsHashSet(string tags)
        {
            if (string.IsNullOrWhiteSpace(tags))
            {
                Log.Error("list of tags is empty");
                return null;
            }

            string[] items = tags.ToLower().Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return new HashSet<string>(items);
        }

        /// <summary>
        /// The last IPv4 gateway of the last Up interface wins. Returns null when none exists.
        /// </summary>
        private static string GetGatewayAddress()
        {
            string result = null;
            foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (network.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (GatewayIPAddressInformation address in network.GetIPProperties().GatewayAddresses)
                    {
                        if (address?.Address?.AddressFamily == AddressFamily.InterNetwork)
                        {
                            result = address.Address.ToString();
                        }
                    }
                }
            }

            return result;
        }

        internal class BridgeResponse
        {
            public string Id { get; set; }
            public string InternalIpAddress { get; set; }
        }
    }
}
