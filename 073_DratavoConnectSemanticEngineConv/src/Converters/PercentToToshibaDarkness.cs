/*
 * Shifts the percentage down by one, scales it by 60/99 and subtracts 30, then returns the rounded
 * integer as a string. ToshibaDarknessToPercent undoes this.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts from percentage to Toshiba darkness -30 to +30 (Default 0)
    /// </summary>
    internal class PercentToToshibaDarkness : Converter
    {
        public PercentToToshibaDarkness(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            if (!Int32.TryParse(args[0], out int val))
                return null;

            // 1 gives -30 and 100 gives 30, while 50 gives -0.30, which rounds to "0". Values
            // outside 1–100 are not clamped.
            return ((int)(Math.Round(((val-1) * (60 / 99.0)) - 30, 0, MidpointRounding.AwayFromZero))).ToString(CultureInfo.InvariantCulture);
        }


    }
}
