/*
 * Scales a percentage by 19.84 and wraps the rounded result with modulo 64, which produces a
 * fine-tune darkness number.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class PercentToHoneywellDarknessFineTune : Converter
    {
        public PercentToHoneywellDarknessFineTune(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;
            if (!int.TryParse(args[0], out int val))
                return null;
            // For 50 the product is 992 and (991 % 64) + 1 = 32. For 100 the result is 64, and for
            // 0 it is -1 % 64 + 1 = 0.
            return (((int)Math.Round(val*19.84, 0, MidpointRounding.AwayFromZero)-1)%64+1).ToString(CultureInfo.InvariantCulture);
        }
    }
}
