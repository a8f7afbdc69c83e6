/*
 * Rescales an integer in 0–64 onto 0–100, rounded away from zero, as an invariant string;
 * out-of-range input gives null.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    class From64To100 : NormalizedTo
    {
        public From64To100(string name) : base(name)
        {
        }

        internal override object ExecuteExpression(int val)
        {
            if (val < 0 || val > 64)
            {
                return null;
            }
            // Example: 1 / 64 × 100 = 1.5625, which rounds to 2.
            return (Math.Round((decimal)val / 64 * 100, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
