using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <inheritdoc />
    public class SimpleTypeEnumConstraint : ISimpleTypeEnumConstraint
    {
        /// <summary>
        ///     The constructor used by the Json Converter
        /// </summary>
        [JsonConstructor]
        public SimpleTypeEnumConstraint()
        {
        }

        /// <summary>
        /// Labels are built only when the enumeration has any. They are then listed in the same
        /// order as the values, one for each.
        /// </summary>
        public SimpleTypeEnumConstraint(Enumeration enumeration)
        {
            availableValues = enumeration.Value;
            if (enumeration.Label.Count > 0)
            {
                availableLabels = new();
                foreach (var enumValue in enumeration.Value)
                {
                    // Find gives null when a value has no label, and the entry for that value
                    // is then null.
                    availableLabels.Add(enumeration.Label.Find(x => x.enumValue == enumValue)?.labelValue);
                }
            }
        }

        private readonly List<string> availableValues;

        private readonly List<string> availableLabels;

        /// <summary>
        /// This exposes the parser's list directly, with no copy made.
        /// </summary>
        public IReadOnlyList<string> AvailableValues => availableValues;

        /// <summary>
        /// This is null when no labels were given.
        /// </summary>
        public IReadOnlyList<string> AvailableLabels => availableLabels;

    }
}
