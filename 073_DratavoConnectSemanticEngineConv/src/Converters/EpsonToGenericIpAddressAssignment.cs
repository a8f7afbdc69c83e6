/*
 * Maps a device IP-assignment word to the generic "Auto" or "Manual", matching "AUTO" and "MANUAL"
 * regardless of case.
 */
using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    class EpsonToGenericIpAddressAssignment : Converter
    {
        public EpsonToGenericIpAddressAssignment(string name) : base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return null;
            }

            // Stays null for a null first argument or any other word, so unmatched input gives
            // null rather than an error.
            string result = null;
            if (string.Equals(args[0], "AUTO", StringComparison.OrdinalIgnoreCase))
            {
                result = "Auto";
            }
            else if (string.Equals(args[0], "MANUAL", StringComparison.OrdinalIgnoreCase))
            {
                result = "Manual";
            }

            return result;
        }
    }
}
