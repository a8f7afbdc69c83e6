/*
 * Parses an integer darkness from the first argument and maps it linearly onto a percentage
 * string; missing or non-integer input gives null.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    class DevConductorDarknessToPercent : Converter
    {
        public DevConductorDarknessToPercent(string name) : base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return null;
            }

            int darkness;
            if (!int.TryParse(args[0], out darkness))
            {
                return null;
            }

            // Example: -5 gives 0 × 9.9 + 1 = 1, and 5 gives 10 × 9.9 + 1 = 100; the result is not
            // clamped.
            int genericVal = (int)Math.Round((darkness + 5) * 9.9 + 1, MidpointRounding.AwayFromZero);

            return genericVal.ToString(CultureInfo.InvariantCulture); ;
        }
    }
}
