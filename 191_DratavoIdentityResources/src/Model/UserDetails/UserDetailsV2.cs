using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.UserDetails
{
    /// <summary>
    /// User details
    /// </summary>
    public class UserDetailsV2
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UserDetailsV2()
        {
            //do nothing
        }

        /// <summary>
        /// User reference id
        /// </summary>

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ReferenceId { get; private set; }

        /// <summary>
        /// User first name
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FirstName { get; private set; }

        /// <summary>
        /// User last name
        /// </summary>

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string LastName { get; private set; }

        /// <summary>
        /// User email
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Email { get; private set; }

        /// <summary>
        /// User phone number
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PhoneNumber { get; private set; }

        /// <summary>
        /// Reset password link
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ResetPasswordLink { get; private set; }
    }
}
