/*
 * Validates host addresses and makes random MAC-style strings. IsValidIpAddress rejects text with
 * neither a dot nor a colon, accepts what IPAddress parses as IPv4 or IPv6, and otherwise falls
 * back to IsValidFqdn.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Dratavo.Connect.Common.RegularExpressions;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Helpers;

public static class NetworkAddressHelper {
    public static bool IsValidIpAddress( string address ) {
        if( !address.Contains( @"." ) && !address.Contains( @":" ) ) {
            return false;
        }

        var isValidIpAddress = IPAddress.TryParse( address, out var ipAddress );
        if( isValidIpAddress ) {
            if( ipAddress.AddressFamily == AddressFamily.InterNetwork ||
                ipAddress.AddressFamily == AddressFamily.InterNetworkV6 ) {
                return true;
            }
        }

        if( IsValidFqdn( address ) ) {
            return true;
        }

        return false;
    }

    public static bool IsValidFqdn( string fqdn ) {
        // Needs dot-separated labels of letters, digits, hyphens or underscores, ending in a label
        // of two or more letters: "printer.example.com" matches, "host.c1" does not.
        var regex = new Regex( @"^((?=\S{1,255}\.)[a-zA-Z0-9\-_]+(\.[a-zA-Z0-9\-_]+)*\.[a-zA-Z]{2,})$",
            RegexOptions.None,
            RegexMatchTimeout.Default );

        return regex.IsMatch( fqdn );
    }

    public static string GetRandomMacAddress() {
        var random = new Random();
        var buffer = new byte[6];
        random.NextBytes( buffer );
        // Bytes 0A and FF become "0A:FF:"; TrimEnd then drops the last colon, which gives 17
        // characters for six bytes.
        var result = string.Concat( buffer.Select( x => $"{x:X2}:" ).ToArray() );
        return result.TrimEnd( ':' );
    }
}
