using System.Net;

namespace Dratavo.Connect.Simulators.Common
{
    public static class IPExtensions
    {
        /// <summary>
        /// Converts a IPv4 address to a int
        /// </summary>
        public static int ToInteger(this IPAddress IP)
        {
            byte[]? bytes = IP.GetAddressBytes();
            return (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
        }

        /// <summary>
        /// Compares two IP addresses. 
        /// </summary>
        /// <param name="IP1">the IP address to compare</param>
        /// <param name="IP2">the IP address to compare it to</param>
        /// <returns>
        /// 1 If the first IP is greater than the second
        /// 0 of they're equal
        /// -1 if the first is less than the second
        /// </returns>
        public static int Compare(this IPAddress IP1, IPAddress IP2)
        {
            int int1 = IP1.ToInteger();
            int int2 = IP2.ToInteger();

            return ((uint)int1).CompareTo((uint)int2);
        }
    }
}
