/*
 * Holds a numeric range's minimum and maximum as their original text, without parsing or checking
 * them.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Range = Dratavo.Connect.Common.Definitions.DataTypes.Range;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <inheritdoc />
    public class SimpleTypeRangeConstraint : ISimpleTypeRangeConstraint
    {
        /// <summary>
        ///     The constructor used by the Json Converter
        /// </summary>
        [JsonConstructor]
        public SimpleTypeRangeConstraint()
        {
        }

        /// <summary>
        /// Only this constructor sets the bounds, so an instance made by the parameterless one has
        /// both bounds null.
        /// </summary>
        public SimpleTypeRangeConstraint(Range range)
        {
            MaxValue=range.max;
            MinValue=range.min;
        }

        /// <inheritdoc />
        public string MinValue { get; }

        /// <inheritdoc />
        public string MaxValue { get; }
    }
}
