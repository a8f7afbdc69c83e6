using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace Dratavo.Connect.Common;

/// <summary>
///     Utility functions for detailed IP address information manipulation.
/// </summary>
public static class IpAddressExtensions
{
    /// <summary>
    /// Provides an IP network address as a 32 bit unsigned integer.
    /// </summary>
    /// <param name="ipAddress">The IPV4 address to convert.</param>
    /// <returns><see cref="UInt32"/> representing the given <see cref="IPAddress"/>.</returns>
    public static uint ToUInt32(this IPAddress ipAddress)
    {
        return BinaryPrimitives.ReadUInt32BigEndian(ipAddress.GetAddressBytes());
    }

    /// <summary>
    /// Provides an IP network address as a 64 bit unsigned integer.
    /// </summary>
    /// <param name="ipAddress">The IP address to convert.</param>
    /// <returns><see cref="UInt64"/> representing the given <see cref="IPAddress"/>.</returns>
    public static ulong ToUInt64(this IPAddress ipAddress)
    {
        // For IPv6 this returns only the first 8 of the 16 address bytes, which is the network
        // prefix half.
        return ipAddress.AddressFamily == AddressFamily.InterNetwork
            ? ipAddress.ToUInt32()
            : BinaryPrimitives.ReadUInt64BigEndian(ipAddress.GetAddressBytes());
    }

    public static IPAddress IpFromUint32(uint ipAddress)
    {
        var ipBytes = BitConverter.GetBytes(ipAddress);
        // GetBytes follows the machine's byte order. Reversing on little-endian hosts gives
        // network order, so 0xC0A80101 becomes 192.168.1.1.
        if (BitConverter.IsLittleEndian)
            Array.Reverse(ipBytes);
        return new IPAddress(ipBytes);
    }

    /// <summary>
    ///     Takes an IP Address and subnet mask, calculates the broadcast address for this subnet.
    /// </summary>
    /// <param name="address">The IP address to to calculate the broadcast address from.</param>
    /// <param name="subnetMask">The subnet mask of the network's address.</param>
    /// <returns><see cref="IPAddress" /> The broadcast address for the network.</returns>
    /// <exception cref="ArgumentException">Thrown if the lengths of the IP address and subnet mask do not match.</exception>
    public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
    {
        var addressBytes = address.GetAddressBytes();
        var maskBytes = subnetMask.GetAddressBytes();

        if (addressBytes.Length != maskBytes.Length) throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

        var broadcastAddress = new byte[addressBytes.Length];
        for (var i = 0; i < broadcastAddress.Length; i++) broadcastAddress[i] = (byte)(addressBytes[i] | (maskBytes[i] ^ 255));

        return new IPAddress(broadcastAddress);
    }

    /// <summary>
    ///     Takes an IP Address and subnet mask, calculates the network address for this subnet.
    /// </summary>
    /// <param name="address">The IP address to to calculate the network address from.</param>
    /// <param name="subnetMask">The subnet mask of the network's address.</param>
    /// <returns><see cref="IPAddress" /> The network address for the network.</returns>
    /// <exception cref="ArgumentException">Thrown if the lengths of the IP address and subnet mask do not match.</exception>
    public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
    {
        var addressBytes = address.GetAddressBytes();
        var maskBytes = subnetMask.GetAddressBytes();

        if (addressBytes.Length != maskBytes.Length) throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

        var broadcastAddress = new byte[addressBytes.Length];
        for (var i = 0; i < broadcastAddress.Length; i++) broadcastAddress[i] = (byte)(addressBytes[i] & maskBytes[i]);

        return new IPAddress(broadcastAddress);
    }

    /// <summary>
    ///     Takes an IP Address and subnet mask, calculates if the other IP address is in the same subnet based on the subnet
    ///     mask.
    /// </summary>
    /// <param name="address2">The IP address to compare subnet with.</param>
    /// <param name="address">The IP address to to calculate the network address from.</param>
    /// <param name="subnetMask">The subnet mask of the network.</param>
    /// <returns>
    ///     <see cref="bool" /> indicating if both IPs are in the same network based on the given subnet mask.
    /// </returns>
    /// <exception cref="ArgumentException">Thrown if the lengths of the IP addresses and subnet mask do not match.</exception>
    public static bool IsInSameSubnet(this IPAddress address2, IPAddress address, IPAddress subnetMask)
    {
        // Both addresses go through the same mask, so a length mismatch in either one throws
        // ArgumentException.
        var network1 = address.GetNetworkAddress(subnetMask);
        var network2 = address2.GetNetworkAddress(subnetMask);

        return network1.Equals(network2);
    }

    /// <summary>
    ///     Checks whether the IP address is a valid IPv4 address.
    /// </summary>
    /// <param name="address">The address to check.</param>
    /// <returns>Boolean that indicates if the string is a valid IPv4 address.</returns>
    public static bool IsValidIpv4Address(this string address)
    {
        // Null, empty and whitespace strings are rejected before parsing is attempted.
        if (string.IsNullOrWhiteSpace(address)) return false;

        var ipAddress = IpAddressUtilities.GetIpAddressFromString(address);

        return ipAddress != null && ipAddress.IsIpv4Address();
    }

    /// <summary>
    ///     Checks whether the IP address is an IPv4 address.
    /// </summary>
    /// <param name="address">The address to check.</param>
    /// <returns>Boolean that indicates if the address is an IPv4 address.</returns>
    public static bool IsIpv4Address(this IPAddress address)
    {
        return address.AddressFamily == AddressFamily.InterNetwork;
    }

    /// <summary>
    ///     Checks whether the IP address is an IPv6 address.
    /// </summary>
    /// <param name="address">The address to check.</param>
    /// <returns>Boolean that indicates if the address is an IPv6 address.</returns>
    public static bool IsIpv6Address(this IPAddress address)
    {
        return address.AddressFamily == AddressFamily.InterNetworkV6;
    }
}
