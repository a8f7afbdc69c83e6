/*
 * Converts Toshiba darkness back to a percentage by adding 30, scaling by 99/60 and adding one.
 * PercentToToshibaDarkness is its inverse.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts from Toshiba darkness which range from -30 to +30 to percentage
    /// </summary>
    internal class ToshibaDarknessToPercent : Converter
    {
        public ToshibaDarknessToPercent(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            if (!Int32.TryParse(args[0], out int val))
                return null;

            // -30 gives "1", and 30 gives 99 + 1, which is "100". Values outside the range are not
            // clamped.
            return (((int)(Math.Round(((val + 30) * (99 / 60.0)) + 1, 0, MidpointRounding.AwayFromZero)))).ToString(CultureInfo.InvariantCulture);
        }
    }
}
