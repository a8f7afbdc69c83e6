/*
 * Enumeration constraint that holds the allowed values and, when the enumeration has any labels, a
 * label list aligned with those values by index.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class SimpleTypeEnumConstraint : ISimpleTypeEnumConstraint
    {
        private readonly List<string> availableValues;

        private readonly List<string> availableLabels;

        [JsonConstructor]
        public SimpleTypeEnumConstraint()
        {
        }

        public SimpleTypeEnumConstraint(Enumeration enumeration)
        {
            // Keeps the enumeration's own value list, not a copy.
            availableValues = enumeration.Value;

            // With zero labels, AvailableLabels is null rather than empty. Otherwise it has one
            // entry per value: for example, values ["a","b"] with only "b" labelled give [null,
            // the label of "b"].
            if (enumeration.Label.Count > 0)
            {
                availableLabels = new List<string>();

                foreach (var enumValue in enumeration.Value)
                {
                    // A value with no matching label gets a null entry, because Find then returns null.
                    availableLabels.Add(enumeration.Label.Find(x => x.enumValue == enumValue)?.labelValue);
                }
            }
        }

        public IReadOnlyList<string> AvailableValues => availableValues;

        public IReadOnlyList<string> AvailableLabels => availableLabels;
    }
}
