/*
 * Describes one property condition in a rule. It aims at devices by id, by type id or by a type
 * within groups. It names a property and its type, and gives an operator, a comparison value and
 * an any-or-all selector. The comparison value is always a string, whatever the PropertyType is.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public class ConditionView
    {
        [JsonProperty("deviceIDs")] // For Newtonsoft.Json
        [JsonPropertyName("deviceIDs")] // For System.Text.Json
        public List<int> DeviceIds { get; set; }

        [JsonProperty("deviceTypeIDs")] // For Newtonsoft.Json
        [JsonPropertyName("deviceTypeIDs")] // For System.Text.Json
        public List<int> DeviceTypeIds { get; set; }

        [JsonProperty("deviceTypeInDeviceGroups")] // For Newtonsoft.Json
        [JsonPropertyName("deviceTypeInDeviceGroups")] // For System.Text.Json
        public DeviceTypeInDeviceGroups DeviceTypeInDeviceGroups { get; set; }

        /// <summary>
        /// AnyOrAll is a non-nullable enum, so if it is omitted it takes its zero value.
        /// </summary>
        [JsonProperty("anyOrAll")] // For Newtonsoft.Json
        [JsonPropertyName("anyOrAll")] // For System.Text.Json
        public AnyAllSelector AnyOrAll { get; set; }

        [JsonProperty("property")] // For Newtonsoft.Json
        [JsonPropertyName("property")] // For System.Text.Json
        public string Property { get; set; }

        /// <summary>
        /// The partly qualified name resolves through the enclosing Dratavo.IoT namespace, so it
        /// refers to Dratavo.IoT.Common.Definitions.DataTypes.PropertyType.
        /// </summary>
        [JsonProperty("propertyType")] // For Newtonsoft.Json
        [JsonPropertyName("propertyType")] // For System.Text.Json
        public Common.Definitions.DataTypes.PropertyType PropertyType { get; set; }

        [JsonProperty("comparisonOperator")] // For Newtonsoft.Json
        [JsonPropertyName("comparisonOperator")] // For System.Text.Json
        public string ComparisonOperator { get; set; }

        /// <summary>
        /// The value is sent as text whatever the property type is, so any parsing happens outside
        /// this class.
        /// </summary>
        [JsonProperty("comparisonValue")] // For Newtonsoft.Json
        [JsonPropertyName("comparisonValue")] // For System.Text.Json
        public string ComparisonValue { get; set; }

        /// <summary>
        /// If this is omitted it defaults to false.
        /// </summary>
        [JsonProperty("isPropertyToPropertyComparison")] // For Newtonsoft.Json
        [JsonPropertyName("isPropertyToPropertyComparison")] // For System.Text.Json
        public bool IsPropertyToPropertyComparison { get; set; }
    }
}
