/*
 * Checks, ignoring case, whether the address a peer connected with matches the address named in
 * its certificate. A certificate name that starts with "*." matches a host name that has one extra
 * leading label, but never an IP address.
 */
using System.Net;

namespace Dratavo.IoT.Common
{
    public class RemoteAddress
    {
        public static bool Validate(ReadOnlySpan<char> actualRemoteAddress, ReadOnlySpan<char> certificateRemoteAddress)
        {
            const string shortHandWildCard = "*.";
            const string dot = ".";

            var dotSpan = dot.AsSpan();
            if (actualRemoteAddress.EndsWith(dotSpan))
            {
                // TrimEnd removes every trailing dot, so "host." becomes "host", and an input of
                // only dots is rejected.
                actualRemoteAddress = actualRemoteAddress.TrimEnd(dotSpan); // This is because they are giving weird remote address
                if (actualRemoteAddress.IsEmpty)
                    return false;
            }

            var isIp = IPAddress.TryParse(actualRemoteAddress, out _);
            // Example: for certificate "*.b.c" and actual "a.b.c", the certificate becomes "b.c".
            // That isn't equal to "a.b.c", so the first label is cut, giving "b.c", which matches.
            // "b.c" itself matches at the first comparison. "x.a.b.c" becomes "a.b.c" and fails.
            if (!isIp && certificateRemoteAddress.StartsWith(shortHandWildCard.AsSpan()) && certificateRemoteAddress.Length > shortHandWildCard.Length)
            {
                certificateRemoteAddress = certificateRemoteAddress[shortHandWildCard.Length..];
                if (certificateRemoteAddress.Equals(actualRemoteAddress, StringComparison.OrdinalIgnoreCase))
                    return true;

                // When there is no dot, IndexOf returns -1, the start index is 0, and the address
                // is left as it is.
                actualRemoteAddress = actualRemoteAddress[(actualRemoteAddress.IndexOf(dotSpan) + 1)..];
            }

            return certificateRemoteAddress.Equals(actualRemoteAddress, StringComparison.OrdinalIgnoreCase);
        }
    }
}
