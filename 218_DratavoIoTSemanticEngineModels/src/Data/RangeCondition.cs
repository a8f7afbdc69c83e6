/*
 * Clamps a numeric text value to inclusive bounds that are stored as text. When the value falls
 * outside a bound, Apply returns that bound's own text. Clone makes a shallow copy, which is
 * enough because every property is a string.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class RangeCondition : ICondition
    {
        [JsonConstructor]
        public RangeCondition()
        {
        }

        public RangeCondition(string expression, Range range)
        {
            Expression = expression;
            MaxValue = range.max;
            MinValue = range.min;
        }

        public string MinValue { get; set; }

        public string MaxValue { get; set; }

        public string Expression { get; set; }

        public string Apply(string value)
        {
            // double.Parse uses the invariant culture and throws on null or non-numeric text,
            // including an unset bound.
            double min = double.Parse(MinValue, System.Globalization.CultureInfo.InvariantCulture);
            double max = double.Parse(MaxValue, System.Globalization.CultureInfo.InvariantCulture);
            double valueToTest = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);

            // Example with min "0" and max "100": "150" returns "100" and "-5" returns "0". A
            // value at or inside the bounds, such as "042.5", comes back as its original text
            // without being normalised.
            if (valueToTest > max)
            {
                return MaxValue;
            }

            if (valueToTest < min)
            {
                return MinValue;
            }

            return value;
        }

        public ICondition Clone()
        {
            return (RangeCondition) MemberwiseClone();
        }
    }
}
