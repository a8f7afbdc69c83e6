/*
 * Maps a PrinterSim address-assignment word in the first argument to the generic Auto or Manual
 * label, ignoring case.
 */
using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts from PrinterSim IP address assignment (DHCP, STATIC) to generic addressing (Auto, Manual)
    /// </summary>
    internal class PrinterSimToGenericIpAddressAssignment : Converter
    {
        public PrinterSimToGenericIpAddressAssignment(string name) :
            base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            string param1 = null;

            // Any other text, or a null first argument, matches neither comparison, so param1
            // stays null and null is returned rather than the input.
            if (string.Equals(args[0], "DHCP", StringComparison.OrdinalIgnoreCase))
                param1 = "Auto";
            else if (string.Equals(args[0], "STATIC", StringComparison.OrdinalIgnoreCase))
                param1 = "Manual";

            return param1;
        }
    }
}
