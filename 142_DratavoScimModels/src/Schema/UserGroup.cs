using System.ComponentModel;
using Newtonsoft.Json;
using Dratavo.Scim.Models.Attributes;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Class which holds the group information of the user. 
    /// </summary>
    public class UserGroup
    {
        /// <summary>
        /// Identifier of the group.
        /// </summary>
        [Description("Group identifier.")]
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        /// <summary>
        /// Group Name.
        /// </summary>
        [Description("Group name")]
        [JsonProperty(PropertyName = "display")]
        public string Display { get; set; }

        /// <summary>
        /// Uri of the resource.
        /// </summary>
        [Description("Uri of the group resource")]
        [JsonProperty(PropertyName = "$ref")]
        public string Uri { get; set; }
    }
}
