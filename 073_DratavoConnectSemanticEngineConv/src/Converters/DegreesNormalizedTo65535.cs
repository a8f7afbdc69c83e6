/*
 * Scales a non-negative degree value toward 0–65535 and returns it as an invariant-culture string;
 * negative input gives null.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    class DegreesNormalizedTo65535 : NormalizedTo
    {
        public DegreesNormalizedTo65535(string name) : base(name)
        {
        }

        internal override object ExecuteExpression(int val)
        {
            if (val < 0)
            {
                return null;
            }
            // Example: 90 × 182.041666667 ≈ 16383.75, rounded away from zero to "16384".
            return Math.Round(182.041666667 * val, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
        }
    }
}
