/*
 * Plain holder for four IP addresses of a host; nothing here computes or checks them.
 */
using System.Net;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class HostIpInfo
    {
        public IPAddress HostIpAddress { get; set; }

        public IPAddress SubnetMask { get; set; }

        public IPAddress NetworkAddress { get; set; }

        public IPAddress BroadcastAddress { get; set; }
    }
}
