/*
 * Finds local IPv4 addresses: either every address resolved for the machine's host name, or the
 * one address the operating system picks for outbound traffic.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public static class NetworkHelper
    {
        /// <summary>
        /// Returns the IP address and returns a string of all local IP addresses.
        /// </summary>
        /// <returns>A list of semi-colon separated IP addresses</returns>
        public static string GetLocalIpAddresses()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            // Only IPv4 entries are kept, joined with a semicolon and a space.
            return string.Join("; ", host.AddressList.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork));
        }

        public static string GetHostIpAddress()
        {
            var hostIPAddress= "127.0.0.1";
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    // Connecting a UDP socket sends no packet; it only makes the OS choose a route
                    // and bind a local address, which is read back as the host address.
                    socket.Connect("8.8.8.8", 65530);
                    var endPoint = socket.LocalEndPoint as IPEndPoint;
                    if (endPoint != null)
                    {
                        hostIPAddress = endPoint.Address.ToString();
                    }
                }
            }
            catch (Exception) { }

            // Any socket failure leaves the loopback default in place.
            return hostIPAddress;
        }
    }
}
