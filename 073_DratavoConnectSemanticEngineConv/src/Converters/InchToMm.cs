/*
 * Converts inches to millimetres, rounded to two decimals with halves away from zero, as an
 * invariant-culture string; unparseable input yields null.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class InchToMm : Converter
    {
        public InchToMm(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            if (!Single.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
                return null;

            // The float is widened to double and its small binary error falls away in the
            // rounding: "0.1" gives 2.5400000378…, returned as "2.54".
            double mm = Math.Round(25.4*val, 2, MidpointRounding.AwayFromZero);

            return mm.ToString(CultureInfo.InvariantCulture);
        }
    }
}
