/*
 * Describes the data type of an action input: a base PropertyType, whether it is a list, allowed
 * enum values or numeric range, conditions, defaults, a hide condition, and limits such as string
 * length, file size and step size, plus units. Clone rebuilds the collection-valued members so
 * that editing them on the copy leaves the source unchanged. Members that Clone does not rebuild,
 * such as HideCondition, stay shared between copy and source.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.SemanticEngine.Models.Data;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Actions
{
    public sealed class ActionInputType : SemanticEngine.Parser.IActionInputType
    {
        [JsonPropertyName("type")]
        public Dratavo.Connect.Common.Definitions.DataTypes.PropertyType Type { get; set; }
        [JsonPropertyName("isList")]
        public bool IsList { get; set; }
        [JsonPropertyName("enumValues")]
        public Models.Data.Enum EnumValues { get; set; }
        [JsonPropertyName("rangeValues")]
        public Models.Data.Range RangeValues { get; set; }
        [JsonPropertyName("conditionValues")]
        public List<ICondition> ConditionValues { get; set; }
        /// <summary>
        /// Starts empty; Clone copies it with the List constructor, which throws if it has been set
        /// to null.
        /// </summary>
        [JsonPropertyName("defaultValue")]
        public List<string> DefaultValue { get; set; } = new List<string>();
        [JsonPropertyName("hideCondition")]
        public SemanticEngine.Models.Hide.IHideCondition HideCondition { get; set; }
        [JsonPropertyName("maxStringLength")]
        public uint? MaxStringLength { get; set; }
        [JsonPropertyName("maxFileSizeKb")]
        public uint? MaxFileSizeKb { get; set; }
        [JsonPropertyName("stepSize")]
        public double? StepSize { get; set; }
        [JsonPropertyName("unitOfMeasure")]
        public string UnitOfMeasure { get; set; }
        [JsonPropertyName("preferredMetricUnits")]
        public string PreferredMetricUnits { get; set; }
        [JsonPropertyName("preferredImperialUnits")]
        public string PreferredImperialUnits { get; set; }

        public ActionInputType Clone()
        {
            ActionInputType clone = (ActionInputType)MemberwiseClone();
            clone.DefaultValue = new List<string>(DefaultValue);
            // A null list stays null; otherwise each condition is cloned through its own Clone.
            clone.ConditionValues = ConditionValues?.Select(x => x.Clone()).ToList();
            if (EnumValues != null)
            {
                // Values and Labels are copied in the same order, so any pairing by index between
                // them is kept.
                clone.EnumValues = new Models.Data.Enum();
                clone.EnumValues.Values.AddRange(EnumValues.Values);
                clone.EnumValues.Labels.AddRange(EnumValues.Labels);
            }
            if (RangeValues != null)
            {
                // Bounds are strings, so copying them field by field is a full copy.
                clone.RangeValues = new Models.Data.Range();
                clone.RangeValues.MaxValue = RangeValues.MaxValue;
                clone.RangeValues.MinValue = RangeValues.MinValue;
            }
            return clone;
        }
    }
}
