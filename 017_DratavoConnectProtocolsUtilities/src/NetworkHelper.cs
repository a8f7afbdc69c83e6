using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public static class NetworkHelper
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Default addresses to use
        /// </summary>
        private static readonly IPAddress DefaultHostIpAddress = IPAddress.Parse("127.0.0.1");
        private static readonly IPAddress DefaultSubnetMask = IPAddress.Parse("255.255.255.0");
        /// <summary>
        /// The fallback network and broadcast addresses are derived once from the fallback host and
        /// mask, so all four defaults agree with each other.
        /// </summary>
        private static readonly IPAddress DefaultNetworkAddress = DefaultHostIpAddress.GetNetworkAddress(DefaultSubnetMask);
        private static readonly IPAddress DefaultBroadcastAddress = DefaultHostIpAddress.GetBroadcastAddress(DefaultSubnetMask);

        public static string GetLocalIpAddresses()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            // Only IPv4 addresses resolved for the local host name are kept, joined with "; ".
            return string.Join("; ", host.AddressList.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork));
        }

        public static string GetHostIpAddress()
        {
            // Gives the fallback loopback text when no outgoing address could be found.
            return GetHostIpAddressInfo().HostIpAddress.ToString();
        }

        public static HostIpInfo GetHostIpAddressInfo()
        {
            var hostIpAddress = DefaultHostIpAddress;
            var subnetMask = DefaultSubnetMask;
            var networkAddress = DefaultNetworkAddress;
            var broadcastAddress = DefaultBroadcastAddress;
            try
            {
                // Ref: https://stackoverflow.com/questions/6803073/get-local-ip-address
                using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
                // Connect on a UDP socket sends no packet. It only makes the OS pick the local
                // address it would route to that destination, which LocalEndPoint then exposes.
                socket.Connect("8.8.8.8", 65530);
                if (socket.LocalEndPoint is IPEndPoint endPoint)
                {
                    hostIpAddress = endPoint.Address;
                    // The mask comes from the interface owning this exact address, or the fallback
                    // mask when none matches.
                    subnetMask = GetSubnetMaskForIp(endPoint.Address);
                    networkAddress = endPoint.Address.GetNetworkAddress(subnetMask);
                    broadcastAddress = endPoint.Address.GetBroadcastAddress(subnetMask);
                }
            }
            catch (Exception)
            {
                //ignore exceptions and return from the function
            }
            // A throw part way through keeps the values assigned so far. For example, a failing
            // mask lookup returns the real host address with the fallback mask, network and
            // broadcast.
            return new HostIpInfo()
            {
                HostIpAddress = hostIpAddress,
                SubnetMask = subnetMask,
                NetworkAddress = networkAddress,
                BroadcastAddress = broadcastAddress
            };
        }

        public static IEnumerable<IPAddress> GetAllAddressesOnSubnet(IPAddress networkAddress, IPAddress broadcastAddress)
        {
            // Treating both addresses as 32-bit integers lets the range be walked by incrementing.
            var networkAddressUint32 = networkAddress.ToUInt32();
            var maxAddressUInt32 = broadcastAddress.ToUInt32();

            // Both bounds are skipped, because the walk starts one above the network value and
            // stops before the broadcast value. A broadcast value at most one above the network
            // value yields nothing. The sequence is lazy and is produced only as the caller
            // iterates.
            var addrUint32 = networkAddressUint32 + 1;
            while (addrUint32 < maxAddressUInt32)
            {
                yield return IpAddressExtensions.IpFromUint32(addrUint32);
                addrUint32++;
            }
        }

        private static IPAddress GetSubnetMaskForIp(IPAddress address)
        {
            // Searches the unicast IPv4 entries of every interface, and the first entry equal to
            // the given address wins.
            var temp = NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetIPProperties())
                .SelectMany(p => p.UnicastAddresses)
                .Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork)
                .FirstOrDefault(u => u.Address.Equals(address));

            return temp == null ? DefaultSubnetMask : temp.IPv4Mask;
        }

        /// <summary>
        /// Resolve the host name or IP address.
        /// </summary>
        /// <param name="hostNameOrAddress"></param>
        /// <returns>null if resolution failed</returns>
        public static async Task<IPAddress> DnsLookupAsync(string hostNameOrAddress)
        {
            // Null or empty input returns null before any DNS call.
            if (string.IsNullOrEmpty(hostNameOrAddress))
            {
                return null;
            }

            try
            {
                var host = await Dns.GetHostEntryAsync(hostNameOrAddress).ConfigureAwait(false);
                // Only the first returned address is used, whatever its address family. An empty
                // list falls through to the null at the end.
                if (host.AddressList.Any())
                {
                    return host.AddressList[0];
                }
            }
            catch (SocketException ex)
            {
                // HostNotFound is an expected outcome and yields null silently. Other socket
                // errors, and every other exception, are logged as warnings.
                if (ex.SocketErrorCode != SocketError.HostNotFound)
                {
                    Log.Warn($"Failed to perform DNS lookup for {hostNameOrAddress}, {ex.Message}");
                }
            }
            catch (Exception ex)
            {
                Log.Warn($"Failed to perform DNS lookup for {hostNameOrAddress}, {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Resolve the host name for the IP address.
        /// </summary>
        /// <param name="address"></param>
        /// <returns>null if resolution failed</returns>
        public static async Task<string> ReverseDnsLookupAsync(IPAddress address)
        {
            try
            {
                // Any failure ends in one of the catches and gives null, so callers must check the
                // result rather than catch.
                var host = await Dns.GetHostEntryAsync(address).ConfigureAwait(false);
                return host.HostName;
            }
            catch (SocketException ex)
            {
                if (ex.SocketErrorCode != SocketError.HostNotFound)
                {
                    Log.Warn($"Failed to perform reverse DNS lookup for IP {address}, {ex.Message}");
                }
            }
            catch (Exception ex)
            {
                Log.Warn($"Failed to perform reverse DNS lookup for IP {address}, {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Resolve the host name for the IP address.
        /// </summary>
        /// <param name="address"></param>
        /// <returns>null if resolution failed</returns>
        public static async Task<string> ReverseDnsLookupAsync(string address)
        {
            // Unlike the IPAddress overload, this one screens out null or empty text before
            // calling DNS.
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }

            try
            {
                var host = await Dns.GetHostEntryAsync(address).ConfigureAwait(false);
                return host.HostName;
            }
            catch (SocketException ex)
            {
                if (ex.SocketErrorCode != SocketError.HostNotFound)
                {
                    Log.Warn($"Failed to perform reverse DNS lookup for IP {address}, {ex.Message}");
                }
            }
            catch (Exception ex)
            {
                Log.Warn($"Failed to perform reverse DNS lookup for IP {address}, {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Converts host:port into OS-independent IPEndPoint
        /// </summary>
        /// <param name="hostWithPort"></param>
        /// <returns></returns>
        public static async Task<Result<IPEndPoint>> ResolveToIpEndpointAsync(string hostWithPort)
        {
            // Splitting on every colon means text with extra colons gives more than two parts and
            // fails with the port message. For example, "host:80" passes while "host" and "::1:80"
            // fail.
            var hostPortSplit = hostWithPort.Split(':');
            if (hostPortSplit.Length != 2 || !int.TryParse(hostPortSplit[1], out var port))
            {
                return Result<IPEndPoint>.Failure("Port is not provided");
            }

            return await ResolveToIpEndpointAsync(hostPortSplit[0], port);
        }

        /// <summary>
        /// Converts host/ip and port into OS-independent IPEndPoint
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public static async Task<Result<IPEndPoint>> ResolveToIpEndpointAsync(string host, int port)
        {
            // IP literals skip DNS, and any other text goes through DnsLookupAsync, whose null
            // covers both failed and empty lookups.
            if (!IPAddress.TryParse(host, out var ipAddress))
            {
                ipAddress = await DnsLookupAsync(host);
            }

            if (ipAddress == null)
            {
                return Result<IPEndPoint>.Failure($"Cannot resolve IP address for {host}:{port}");
            }

            try
            {
                // The IPEndPoint constructor throws for a port outside 0 to 65535, such as 70000,
                // and that becomes a failed Result instead of an exception.
                return Result<IPEndPoint>.Success(new IPEndPoint(ipAddress, port));
            }
            catch (Exception ex)
            {
                return Result<IPEndPoint>.Failure(ex);
            }
        }
    }
}
