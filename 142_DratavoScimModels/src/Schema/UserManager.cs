using System;
using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Class which holds the manager of the user. 
    /// </summary>
    public class UserManager
    {
        /// <summary>
        /// Value.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        /// <summary>
        /// Ref.
        /// </summary>
        [JsonProperty(PropertyName = "$ref")]
        public Uri Ref { get; set; }

        /// <summary>
        /// DisplayName.
        /// </summary>
        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }
    }
}
