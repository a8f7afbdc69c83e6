/*
 * Shifts the percentage down by one, scales it by 15/99 and returns the rounded whole number as a
 * string. TSCDarknessToPercent applies the reverse.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts from percentage to TSCDarkness return numbers between 0 to 15
    /// </summary>
    internal class PercentToTSCDarkness : Converter
    {
        public PercentToTSCDarkness(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            if (!Int32.TryParse(args[0], out var val))
                return null;

            // 1 gives 0, 100 gives 15, and 50 gives 7.42, which becomes "7". Inputs outside 1–100
            // are not clamped.
            return ((int) (Math.Round((val - 1)*(15/99.0), 0, MidpointRounding.AwayFromZero))).ToString(CultureInfo.InvariantCulture);
        }
    }
}
