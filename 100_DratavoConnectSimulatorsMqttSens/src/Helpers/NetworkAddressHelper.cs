/*
 * Holds two static network helpers for the sensor simulator: one checks that a string is a literal
 * IPv4 or IPv6 address, the other builds a random MAC address string for simulated devices.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Dratavo.Connect.Simulators.Common.Mqtt;

namespace Dratavo.Connect.Simulators.Mqtt.Sensors.Helpers;

public static class NetworkAddressHelper
{
    public static bool IsValidIpAddress(string address)
    {
        if (!address.Contains(".") && !address.Contains(":"))
        {
            return false;
        }

        if (IPAddress.TryParse(address, out var ip))
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork ||
                ip.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return true;
            }
        }

        return false;
    }

    public static string GetRandomMacAddress()
    {
        var buffer = new byte[6];
        // Six bytes come from the shared rand generator on the simulator class.
        ConnectMQTTSimulator.rand.NextBytes(buffer);

        // Each byte is written as two uppercase hex digits, so 10 becomes "0A", giving 17
        // characters such as "0A:FF:…".
        return string.Join(":", buffer.Select(x => $"{x:X2}").ToArray());
    }
}
