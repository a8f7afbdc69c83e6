using System;
using System.Net;

namespace Dratavo.Connect.Common
{
    public class RemoteAddress
    {
        /// <summary>
        /// Matches a connection's host name against a certificate name, allowing a leading "*."
        /// wildcard for names that are not IP addresses.
        /// </summary>
        public static bool Validate(ReadOnlySpan<char> actualRemoteAddress, ReadOnlySpan<char> certificateRemoteAddress)
        {
            // If the remote address from the requests ends with a dot, trim it off
            const string dot = ".";
            if (actualRemoteAddress.EndsWith(dot))
            {
                // Trims every trailing dot, so "host.." becomes "host".
                actualRemoteAddress = actualRemoteAddress.TrimEnd(dot);
                //if the address was given literally as "." it will be empty
                if (actualRemoteAddress.IsEmpty)
                {
                    return false;
                }
            }

            //If the remote address is not an ip address and the cert contains a wildcard, compare against the wildcard domain
            if (!IPAddress.TryParse(actualRemoteAddress, out _) && certificateRemoteAddress.StartsWith("*.") && certificateRemoteAddress.Length > 2)
            {
                certificateRemoteAddress = certificateRemoteAddress.Slice(2);
                //If removing the "*." makes the two the same, then the remote address is defined in as a wildcard in the remote address
                if (certificateRemoteAddress.Equals(actualRemoteAddress, StringComparison.OrdinalIgnoreCase))
                {
                    // A bare base domain passes too: "*.example.com" matches "example.com".
                    return true;
                }
                //Otherwise remove one of the domain segments from the actual address, to compare it to a wilcard certificate remote address
                actualRemoteAddress = actualRemoteAddress.Slice(actualRemoteAddress.IndexOf(".".AsSpan()) + 1);
            }

            return certificateRemoteAddress.Equals(actualRemoteAddress, StringComparison.OrdinalIgnoreCase);
        }
    }
}
