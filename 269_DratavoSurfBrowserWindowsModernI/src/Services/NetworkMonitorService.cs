using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <see cref="INetworkMonitorService" />
    internal sealed class NetworkMonitorService : INetworkMonitorService
    {
        private const string BrowsingRestrictedMessageKey = "BrowsingRestrictedMessage";
        private readonly INetworkInterfaceWrapper _networkInterfaceWrapper;
        private readonly ISurfPayloadService _surfPayloadService;

        public NetworkMonitorService(INetworkInterfaceWrapper networkInterfaceWrapper, ISurfPayloadService surfPayloadService)
        {
            _networkInterfaceWrapper = networkInterfaceWrapper ?? throw new ArgumentNullException(nameof(networkInterfaceWrapper));
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
        }

        /// <summary>
        /// Asks the Windows network list manager.
        /// </summary>
        public bool IsInternetAvailable()
        {
            return NetworkUtils.IsInternetAvailable();
        }

        /// <summary>
        /// Browsing is restricted when the payload lists the allowed network types and the type of
        /// the active network is not among them.
        /// </summary>
        public bool IsInRestrictedNetwork()
        {
            // Any missing link in the chain, or an empty list, means no restriction.
            var allowedNetworks = _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.AllowedNetworks?.List;
            if (allowedNetworks == null || allowedNetworks.Count == 0)
            {
                return false;
            }

            // The enum name is compared case-insensitively, so payload entries must read like
            // WiFi, Ethernet, Cellular, Other or Unknown.
            var networkType = GetNetworkType().ToString();
            // With no active interface the type is Unknown, which counts as restricted unless
            // Unknown is listed.
            return !allowedNetworks.Any(allowed => string.Equals(allowed, networkType, StringComparison.OrdinalIgnoreCase));
        }

        public string GetBrowsingRestrictedMessageKey()
        {
            return BrowsingRestrictedMessageKey;
        }

        /// <summary>
        /// The IPv4 address of the active network; loopback when there is none.
        /// </summary>
        public IPAddress GetLocalIPv4Address()
        {
            // The first IPv4 address in interface order wins; an IPv6-only or disconnected machine
            // gets 127.0.0.1.
            return GetActiveInterfaces()
                .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                .Select(unicast => unicast.Address)
                .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork) ?? IPAddress.Loopback;
        }

        private NetworkType GetNetworkType()
        {
            // Only the first active interface, in the order the wrapper returns, decides the type.
            var networkInterface = GetActiveInterfaces().FirstOrDefault();
            if (networkInterface == null)
            {
                return NetworkType.Unknown;
            }

            switch (networkInterface.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.Ethernet3Megabit:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.GigabitEthernet:
                    return NetworkType.Ethernet;
                case NetworkInterfaceType.Wireless80211:
                    return NetworkType.WiFi;
                case NetworkInterfaceType.Wwanpp:
                case NetworkInterfaceType.Wwanpp2:
                    return NetworkType.Cellular;
                // Every type not named above, such as PPP or Token Ring, counts as Other.
                default:
                    return NetworkType.Other;
            }
        }

        private System.Collections.Generic.IEnumerable<NetworkInterface> GetActiveInterfaces()
        {
            // Down, loopback and tunnel interfaces are left out. The query is lazy, so each
            // enumeration asks the wrapper again.
            return _networkInterfaceWrapper.GetAllNetworkInterfaces().Where(networkInterface =>
                networkInterface.OperationalStatus == OperationalStatus.Up
                && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
        }
    }
}
