/*
 * Rescales an integer in 0–65535 onto 0–360, rounded away from zero, as an invariant string;
 * out-of-range input gives null.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    class From65535To360 : NormalizedTo
    {
        public From65535To360(string name) : base(name)
        {
        }

        internal override object ExecuteExpression(int val)
        {
            if (val < 0 || val > 65535)
            {
                return null;
            }
            // Example: 32768 gives about 180.0027, so 180.
            return (Math.Round((decimal)val / 65535 * 360, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
