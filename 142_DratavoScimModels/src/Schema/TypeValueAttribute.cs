using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// <see cref="Resource"/> Attribute contains type and value properties.
    /// </summary>
    public class TypeValueAttribute
    {
        /// <summary>
        /// A label indicating the attribute's function, e.g., 'aim', 'gtalk', 'mobile', 'work', 'home'.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// The attribute's significant value, e.g. the phone number or system ID.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }
}
