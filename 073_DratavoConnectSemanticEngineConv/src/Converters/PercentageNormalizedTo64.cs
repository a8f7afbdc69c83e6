using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// A concrete implementation of the Percentage Converter the takes a percentage value and returns the value normalized to a 64 scale
    /// </summary>
    internal class PercentageNormalizedTo64 : NormalizedTo
    {
        public PercentageNormalizedTo64(string name) :
            base(name)
        {
        }

        internal override object ExecuteExpression(int val)
        {
            if (val < 0)
                return null;

            // For example 50 gives 32 and 33 gives 21.12, rounded to 21.
            return (Math.Round(((decimal)(64 * val)) / 100, 0, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
