/*
 * Converts tenths of an inch into millimetres rounded to two decimals, the reverse of
 * MmToTenthOfInch, and returns null for missing or unparseable input.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class TenthOfInchToMm : Converter
    {
        public TenthOfInchToMm(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            if (!Single.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
                return null;

            // For example, 10 gives 25.4 and 1 gives 2.54, and "1,000" parses as 1000 because
            // AllowThousands is set.
            double mm = Math.Round(25.4 * val / 10.0, 2, MidpointRounding.AwayFromZero);

            return mm.ToString(CultureInfo.InvariantCulture);
        }

    }
}
