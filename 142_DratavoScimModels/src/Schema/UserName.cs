using System.ComponentModel;
using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// UserName holds users first name and last name.
    /// </summary>
    public sealed class UserName
    {
        /// <summary>
        /// Combination of given name and family name.
        /// </summary>
        [Description("Full name")]
        [JsonProperty(PropertyName = "formatted")]
        public string Formatted { get; set; }

        /// <summary>
        /// Last name.
        /// </summary>
        [Description("Family name or last name of the user")]
        [JsonProperty(PropertyName = "familyName")]
        public string FamilyName { get; set; }

        /// <summary>
        /// First name.
        /// </summary>
        [Description("First name of the user")]
        [JsonProperty(PropertyName = "givenName")]
        public string GivenName { get; set; }
    }
}
