/*
 * Reduces a Honeywell network mode string to "Static" or "DHCP" by case-sensitive substring
 * search, and returns null when neither appears.
 */
using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts from HoneywellNetworkType (DHCP, Static/BOOTP) to generic types (DHCP, Static)
    /// </summary>
    internal class HoneywellNetworkModeToGeneric : Converter
    {
        public HoneywellNetworkModeToGeneric(string name) : base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            string param1 = null;
            // Static and BOOTP are tested first, so "Static/BOOTP" maps to "Static", as does any
            // text that holds both BOOTP and DHCP.
            if (args[0].Contains("Static") || args[0].Contains("BOOTP"))
                param1 = "Static";
            else if (args[0].Contains("DHCP"))
                param1 = "DHCP";

            return param1;
        }
    }
}
