/*
 * Enumeration condition that maps any value outside a fixed list of allowed values to a default.
 * Construction requires a default. Clone copies the list, so a clone's values can be edited
 * without affecting the original.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class EnumCondition : ICondition
    {
        [JsonConstructor]
        public EnumCondition() { }

        public EnumCondition(string expression, Enumeration enumeration)
        {
            // Rejects a null or empty default, because Apply returns the default for every value
            // that is not in the list.
            if (string.IsNullOrEmpty(enumeration.defaultValue))
            {
                throw new ArgumentNullException("An enumeration condition needs a default value set.");
            }
            Expression = expression;
            DefaultValue = enumeration.defaultValue;
            AvailableValues = enumeration.Value;
        }

        public string Expression { get; set; }

        public string DefaultValue { get; set; }

        public List<string> AvailableValues { get; set; }

        public string Apply(string value)
        {
            // Example: with values ["on","off"] and default "off", Apply("dim") returns "off".
            // List.Contains compares strings case-sensitively, so "ON" also returns "off".
            return AvailableValues.Contains(value) ? value : DefaultValue;
        }

        public ICondition Clone()
        {
            var clone = (EnumCondition) MemberwiseClone();
            clone.AvailableValues = AvailableValues != null
                ? new List<string>(AvailableValues)
                : null;

            return clone;
        }
    }
}
