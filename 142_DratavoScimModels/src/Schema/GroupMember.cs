using System;
using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// GroupMember class contain definition for members of Group.
    /// </summary>
    public class GroupMember
    {
        /// <summary>Identifier of the User.</summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        /// <summary>The URI corresponding to a SCIM resource that is a member of the Group.</summary>
        [JsonProperty(PropertyName = "$ref")]
        public Uri Reference { get; set; }
    }
}
