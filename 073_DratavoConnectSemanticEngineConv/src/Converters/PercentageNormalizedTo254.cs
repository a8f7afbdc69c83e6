using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// A concrete implementation of the Percentage Converter the takes a percentage value and returns the value normalized to a 254 scale
    /// </summary>
    internal class PercentageNormalizedTo254 : NormalizedTo
    {
        public PercentageNormalizedTo254(string name) :
            base(name)
        {
        }

        internal override object ExecuteExpression(int val)
        {
            if (val < 0)
                return null;
            
            // For example 50 gives 127 and 100 gives 254.
            return (Math.Round(((decimal)(254*val))/100, 0, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
