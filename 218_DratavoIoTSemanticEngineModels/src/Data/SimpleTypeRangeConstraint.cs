/*
 * Keeps a parsed range's min and max text as read-only bounds. The parameterless constructor
 * leaves both bounds null.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class SimpleTypeRangeConstraint : ISimpleTypeRangeConstraint
    {
        [JsonConstructor]
        public SimpleTypeRangeConstraint() {}

        public SimpleTypeRangeConstraint(Range range)
        {
            MaxValue = range.max;
            MinValue = range.min;
        }
        public string MinValue { get; }

        public string MaxValue { get; }
    }
}
