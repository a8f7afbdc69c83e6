/*
 * Turns a non-negative degree value into a fraction of a full turn, as an invariant-culture
 * string; negative input gives null.
 */
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    class DegreesNormalizedToFloat : NormalizedTo
    {
        public DegreesNormalizedToFloat(string name) : base(name)
        {
        }

        internal override object ExecuteExpression(int val)
        {
            if (val < 0)
            {
                return null;
            }
            // Example: 90 gives "0.25".
            return (val / 360d).ToString(CultureInfo.InvariantCulture);
        }
    }
}
