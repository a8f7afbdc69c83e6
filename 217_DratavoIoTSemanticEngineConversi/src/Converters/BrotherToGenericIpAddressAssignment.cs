/*
 * Maps a device IP-assignment word to the generic "Auto" or "Manual", ignoring case.
 */
using System;

namespace Dratavo.IoT.SemanticEngine.Conversions.Converters
{
    class BrotherToGenericIpAddressAssignment : Converter
    {
        public BrotherToGenericIpAddressAssignment(string name) : base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return null;
            }

            // Any other word, or a null first argument, leaves this null.
            string result = null;
            // All four automatic methods, AUTO, BOOTP, DHCP and RARP, collapse into "Auto"; only
            // STATIC gives "Manual".
            if (string.Equals(args[0], "AUTO", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(args[0], "BOOTP", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(args[0], "DHCP", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(args[0], "RARP", StringComparison.OrdinalIgnoreCase))
            {
                result = "Auto";
            }
            else if (string.Equals(args[0], "STATIC", StringComparison.OrdinalIgnoreCase))
            {
                result = "Manual";
            }

            return result;
        }
    }
}
