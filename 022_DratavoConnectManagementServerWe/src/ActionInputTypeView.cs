/*
 * Copies one ActionInputType into a view whose properties each carry the same key for
 * Newtonsoft.Json and System.Text.Json, so either serializer writes the same JSON. The enum and
 * range constraints are wrapped in EnumView and RangeView only when the source has them. A missing
 * constraint stays null instead of producing an empty wrapper.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Represents the input type view.
    /// </summary>
    public class ActionInputTypeView
    {
        /// <summary>
        /// The constructor overwrites this empty list with the source's DefaultValue, so the
        /// initializer does not survive construction.
        /// </summary>
        [JsonProperty("defaultValue")]
        [JsonPropertyName("defaultValue")]
        public List<string> DefaultValue { get; set; } = new List<string>();

        #region Constructor
        /// <summary>
        /// Initializes Instance of <see cref="ActionInputTypeView"/>
        /// </summary>
        /// <param name="actionInputType"></param>
        public ActionInputTypeView(ActionInputType actionInputType)
        {
            Type = actionInputType.Type;
            // Assigned as is, so the view refers to the source's list object rather than to a
            // copy.
            DefaultValue = actionInputType.DefaultValue;
            IsList = actionInputType.IsList;
            EnumValues = actionInputType.EnumValues == null ? null : new EnumView(actionInputType.EnumValues);
            RangeValues = actionInputType.RangeValues == null ? null : new RangeView(actionInputType.RangeValues);
        }
        #endregion

        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public PropertyType Type { get; set; }

        [JsonProperty("isList")]
        [JsonPropertyName("isList")]
        public bool IsList { get; set; }

        [JsonProperty("enumValues")]
        [JsonPropertyName("enumValues")]
        public EnumView EnumValues { get; set; }

        [JsonProperty("rangeValues")]
        [JsonPropertyName("rangeValues")]
        public RangeView RangeValues { get; set; }
    }
}
