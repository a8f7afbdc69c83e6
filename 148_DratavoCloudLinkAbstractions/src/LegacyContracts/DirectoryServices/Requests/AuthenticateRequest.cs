using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    /// <summary>
    /// Represents the request for Authenticate: the user to check against the directory context
    /// named by Id. The password travels in its unreadable (Base64) form.
    /// </summary>
    [DataContract]
    public class AuthenticateRequest : RoutableRequest
    {
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password, in its unreadable form.
        /// </summary>
        [DataMember]
        public string Password { get; set; }
    }
}
