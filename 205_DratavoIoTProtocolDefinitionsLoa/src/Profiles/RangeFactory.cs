/*
 * Validates a numeric range: both strings are converted to double, and max must be strictly above
 * min or an Exception is thrown; the original strings are kept.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Data;
using System;
using Range = Dratavo.IoT.ProtocolDefinitions.Models.Data.Range;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles
{
    public class RangeFactory : IRangeFactory
    {
        public Range Create(string max, string min)
        {
            double maxConverted = Convert.ToDouble(max);
            double minConverted = Convert.ToDouble(min);

            // For example, max "5" with min "5" throws.
            if (maxConverted <= minConverted)
            {
                throw new Exception($"The max value is smaller than the min value.");
            }

            return new Range { MaxValue = max, MinValue = min };
        }
    }
}
