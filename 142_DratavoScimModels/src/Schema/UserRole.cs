using System.ComponentModel;
using Newtonsoft.Json;
using Dratavo.Scim.Models.Attributes;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// List of roles in every <see cref="User"/>.
    /// </summary>
    public class UserRole
    {
        /// <summary>
        /// Id of the role.
        /// </summary>
        [Description("Role id")]
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        /// <summary>
        /// Display name of the role.
        /// </summary>
        [Description("Role name")]
        [JsonProperty(PropertyName = "display")]
        public string Display { get; set; }
    }
}
