/*
 * Maps the generic network-mode words "static" and "dhcp", ignoring case, to the device's longer
 * setting labels.
 */
using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    class GenericToHoneywellNetworkMode : Converter
    {
        public GenericToHoneywellNetworkMode(string name) : base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return null;
            }

            // Any other value, including a null first argument, leaves this null, and null is what
            // the method returns.
            string result = null;
            if (string.Equals(args[0], "static", StringComparison.OrdinalIgnoreCase))
            {
                result = "Use Static Addresses";
            }
            else if (string.Equals(args[0], "dhcp", StringComparison.OrdinalIgnoreCase))
            {
                result = "Use DHCP";
            }

            return result;
        }
    }
}
