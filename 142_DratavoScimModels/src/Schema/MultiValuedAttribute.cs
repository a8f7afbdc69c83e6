using System;
using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Class which sets basic property attributes.
    /// </summary>
    public class MultiValuedAttribute
    {

        /// <summary>
        ///  A Boolean value indicating the 'primary' or preferred attribute value for this attribute,  e.g., the preferred phone number or primary phone number.
        /// </summary>
        [JsonProperty(PropertyName = "primary")]
        public bool Primary { get; set; }

        /// <summary>
        /// The attribute's significant value, e.g. the actual email address itself.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }
}
