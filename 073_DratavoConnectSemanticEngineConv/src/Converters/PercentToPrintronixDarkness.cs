/*
 * Maps a 1–100 percentage onto Printronix darkness from -15 to 15, rounding away from zero.
 * PrintronixDarknessToPercent applies the inverse formula.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class PercentToPrintronixDarkness : Converter
    {
        public PercentToPrintronixDarkness(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            if (!Int32.TryParse(args[0], out int val))
                return null;

            // For example, 1 gives -15, 100 gives 15, and 50 gives -0.15, which becomes "0".
            return ((int)(Math.Round(((val - 1) / 3.3) - 15, 0, MidpointRounding.AwayFromZero))).ToString(CultureInfo.InvariantCulture);

        }
    }
}
