/*
 * Parses an integer darkness from the first argument and maps it linearly onto 1–100, returning a
 * boxed int rather than a string; missing or non-integer input gives null.
 */
using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    class EpsonDarknessToPercent : Converter
    {
        public EpsonDarknessToPercent(string name) : base(name)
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

            // Example: 70 gives 1, and 50 gives -32 before the clamp below.
            int genericVal = (int)Math.Round((darkness - 70) * 1.65 + 1, MidpointRounding.AwayFromZero);
            genericVal = genericVal >= 1 ? genericVal : 1;
            // Example: 200 lands well above 100 and is clamped to 100.
            genericVal = genericVal <= 100 ? genericVal : 100;
            return genericVal;
        }
    }
}
