/*
 * Rescales an integer in 0–254 onto 0–100, rounded away from zero, as an invariant string;
 * out-of-range input gives null.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    class From254To100 : NormalizedTo
    {
        public From254To100(string name) : base(name)
        {
        }

        internal override object ExecuteExpression(int val)
        {
            if (val < 0 || val > 254)
            {
                return null;
            }
            // Decimal math keeps the ratio exact: 127 / 254 × 100 gives 50.
            return (Math.Round((decimal)val / 254 * 100, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
