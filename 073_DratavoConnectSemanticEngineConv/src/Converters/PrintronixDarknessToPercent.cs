/*
 * Converts Printronix darkness from -15 to 15 back into a percentage by adding 15, scaling by 3.3
 * and adding one.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class PrintronixDarknessToPercent : Converter
    {
        public PrintronixDarknessToPercent(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            if (!Int32.TryParse(args[0], out int val))
                return null;

            // For example, -15 gives "1", and 15 gives 99 + 1, which is "100".
            return (((int)(Math.Round(((val + 15) * 3.3) + 1d, 0, MidpointRounding.AwayFromZero)))).ToString(CultureInfo.InvariantCulture);
        }
    }
}
