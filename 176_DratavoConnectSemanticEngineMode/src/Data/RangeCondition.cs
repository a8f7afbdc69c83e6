/*
 * Clamps a numeric text value into a range whose bounds come from a parsed Range, and can copy
 * itself.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Range = Dratavo.Connect.Common.Definitions.DataTypes.Range;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <inheritdoc />
    public class RangeCondition : ICondition
    {
        [JsonConstructor]
        public RangeCondition()
        {
        }

        /// <summary>
        /// Bounds are kept as text and are parsed only when Apply runs.
        /// </summary>
        public RangeCondition(string expression, Range range)
        {
            Expression = expression;
            MaxValue = range.max;
            MinValue = range.min;
        }

        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string Expression { get; set; }

        /// <inheritdoc />
        public string Apply(string value)
        {
            // Parsing uses the invariant culture and throws on null or non-numeric text. For example
            // "1.5" is read with a decimal point whatever the process culture.
            double minValue = System.Double.Parse(MinValue, System.Globalization.CultureInfo.InvariantCulture);
            double maxValue = System.Double.Parse(MaxValue, System.Globalization.CultureInfo.InvariantCulture);
            double val = System.Double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            // Out-of-range values are replaced by the stored text of the nearer bound, and
            // in-range values pass through unchanged. With min "0" and max "100", "150" returns
            // "100", "-3" returns "0", and "42.5" returns "42.5".
            if (val > maxValue)
            {
                return MaxValue;
            }

            if (val < minValue)
            {
                return MinValue;
            }

            return value;
        }

        /// <inheritdoc />
        public ICondition Clone()
        {
            // All state is immutable strings, so the memberwise copy needs no further member
            // copying.
            return (RangeCondition)MemberwiseClone();
        }
    }
}
