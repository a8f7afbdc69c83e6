using System.ComponentModel;
using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Class which holds the User Address objects.
    /// </summary>
    public class Address
    {
        /// <summary>
        /// The street address part, which may include house number, street name, P.
        /// </summary>
        [JsonProperty(PropertyName = "streetAddress")]
        public string StreetAddress { get; set; }

        /// <summary>
        /// Name of the locality.
        /// </summary>
        [JsonProperty(PropertyName = "locality")]
        public string Locality { get; set; }

        /// <summary>
        ///  Name of the region, which may be a state, province, or prefecture.
        /// </summary>
        [JsonProperty(PropertyName = "region")]
        public string Region { get; set; }

        /// <summary>
        /// Zip Code or postal code.
        /// </summary>
        [JsonProperty(PropertyName = "postalCode")]
        public string PostalCode { get; set; }

        /// <summary>
        /// Name of the country.
        /// </summary>
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }

        /// <summary>
        /// The full mailing address.
        /// </summary>
        [Description("The full mailing address.")]
        [JsonProperty(PropertyName = "formatted")]
        public string Formatted { get;  set; }

        /// <summary>
        /// A label indicating the attribute's function.
        /// Canonical Values: "work", "home", or "other".
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// A Boolean value indicating the 'primary' or preferred attribute value for this attribute, e.g., the preferred phone number or primary phone number.
        /// </summary>
        [JsonProperty(PropertyName = "primary")]
        public bool Primary { get; set; }
    }
}
