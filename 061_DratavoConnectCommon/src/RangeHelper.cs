using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.Common
{
    /// <summary>
    /// Lists the free values in a contiguous number range so a caller can pick an unused slot.
    /// </summary>
    public class RangeHelper
    {
        /// <summary>
        /// This method returns all values that are NOT taken in the specified range.
        /// </summary>
        /// <param name="rangeMin">The starting number of the range in question.</param>
        /// <param name="rangeLength">The length of the range in question.</param>
        /// <param name="takenValues">Values in the range that are taken.</param>
        /// <returns>All available values that are NOT taken in the specified range.</returns>
        public static HashSet<int> FindAllAvailableInRange(int rangeMin, int rangeLength, HashSet<int> takenValues)
        {
            // A zero or negative length would yield an empty or inverted range, so it is rejected.
            if (rangeLength <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(rangeLength));
            }

            if (takenValues == null)
            {
                throw new ArgumentNullException(nameof(takenValues));
            }

            // Since it's a zero-based index.
            int rangeMax = rangeMin + rangeLength;
            // Result is exclusive at the top: rangeMin 100, rangeLength 5 covers 100 to 104, and
            // with 102 taken it returns {100, 101, 103, 104}.
            var availableValues = new HashSet<int>();

            // rangeMin + rangeLength can overflow int near int.MaxValue, leaving the loop with no
            // values.
            for (int currentValue = rangeMin; currentValue < rangeMax; currentValue++)
            {
                if (!takenValues.Contains(currentValue))
                {
                    availableValues.Add(currentValue);
                }
            }

            return availableValues;
        }
    }
}
