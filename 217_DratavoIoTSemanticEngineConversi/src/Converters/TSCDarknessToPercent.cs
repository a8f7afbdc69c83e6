/*
 * Converts TSC darkness back to a percentage by scaling by 99/15 and adding one, the inverse of
 * PercentToTSCDarkness.
 */
using System;
using System.Globalization;

namespace Dratavo.IoT.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts a scale from 0-15 into a percentage 0-100
    /// </summary>
    internal class TSCDarknessToPercent : Converter
    {
        public TSCDarknessToPercent(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            if (!Int32.TryParse(args[0], out int val))
                return null;

            // 0 gives "1", 15 gives "100", and 7 gives 47.2, which becomes "47". Input outside
            // 0–15 is not clamped.
            return (((int)(Math.Round((val*(99/15.0)) + 1, 0, MidpointRounding.AwayFromZero)))).ToString(CultureInfo.InvariantCulture);
        }
    }
}
