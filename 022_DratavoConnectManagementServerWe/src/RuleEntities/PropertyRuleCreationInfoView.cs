/*
 * Tells a client which comparison operators a property supports and gives a numeric type code, for
 * use when building a property rule.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities
{
    public class PropertyRuleCreationInfoView
    {
        [JsonProperty("comparisonOperators")] // For Newtonsoft.Json
        [JsonPropertyName("comparisonOperators")] // For System.Text.Json
        public IEnumerable<string> ComparisonOperators { get; set; }

        /// <summary>
        /// Type is a plain int, not an enum, so both serializers read and write it as a raw number.
        /// </summary>
        [JsonProperty("type")] // For Newtonsoft.Json
        [JsonPropertyName("type")] // For System.Text.Json
        public int Type { get; set; }
    }
}
