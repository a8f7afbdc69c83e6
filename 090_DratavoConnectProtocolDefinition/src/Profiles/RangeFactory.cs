/*
 * Builds a Range after checking that max is strictly greater than min. The bounds are parsed as
 * doubles only for the check and are stored as the original strings.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using System;
using Range = Dratavo.Connect.ProtocolDefinitions.Models.Data.Range;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles
{
    public class RangeFactory : IRangeFactory
    {
        public Range Create(string max, string min)
        {
            // Parsing follows the current culture; text that is not a number throws a
            // FormatException.
            var maxValue = Convert.ToDouble(max);
            var minValue = Convert.ToDouble(min);
            // Equal bounds are rejected too: max "5" with min "5" throws.
            if (maxValue <= minValue)
            {
                throw new Exception("The max value is smaller than the min value.");
            }
            return new Range
            {
                MaxValue = max,
                MinValue = min
            };
        }
    }
}
