using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// A concrete implementation of the Percentage Converter the takes a percentage value and returns the divided by 100.0f scale value
    /// </summary>
    internal class PercentageNormalizedToFloat : NormalizedTo
    {
        public PercentageNormalizedToFloat(string name) :
            base(name)
        {
        }

        internal override object ExecuteExpression(int val)
        {
            if (val < 0)
                return null;
            
            // For example 50 gives "0.5" and 100 gives "1".
            return ((val / 100.0f)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
