/*
 * Converts IP addresses to and from unsigned integers in network (big-endian) byte order, and
 * derives network and broadcast addresses by applying a subnet mask byte by byte. The subnet test
 * is built on the network-address calculation. Both mask calculations require the address and the
 * mask to have the same byte length.
 */
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace Dratavo.IoT.NetStandardCommon
{
    public static class IpAddressExtensions
    {
        public static UInt32 ToUInt32(this IPAddress ipAddress)
        {
            return BinaryPrimitives.ReadUInt32BigEndian(ipAddress.GetAddressBytes());
        }

        public static UInt64 ToUInt64(this IPAddress ipAddress)
        {
            if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
            {
                // An IPv4 value is just widened to 64 bits; for IPv6 the next line reads only the
                // first eight of the sixteen bytes.
                return ToUInt32(ipAddress);
            }

            return BinaryPrimitives.ReadUInt64BigEndian(ipAddress.GetAddressBytes());
        }

        public static IPAddress IpFromUint32(UInt32 ipAddress)
        {
            var bytes = BitConverter.GetBytes(ipAddress);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return new IPAddress(bytes);
        }

        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }

            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte) (ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }
            return new IPAddress(broadcastAddress);
        }

        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }

            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            }
            return new IPAddress(broadcastAddress);
        }

        public static bool IsInSameSubnet(this IPAddress address2, IPAddress address, IPAddress subnetMask)
        {
            IPAddress network1 = GetNetworkAddress(address, subnetMask);
            IPAddress network2 = GetNetworkAddress(address2, subnetMask);

            // Equal network addresses under the same mask mean the same subnet; note that the
            // extended instance is address2.
            return network1.Equals(network2);
        }
    }
}
