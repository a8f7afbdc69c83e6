using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    /// <summary>
    /// Represents a request related to a user principal.
    /// </summary>
    [DataContract]
    [KnownType(typeof(UserPrincipal))]
    public class UserPrincipalRequest : RoutableRequest
    {
        /// <summary>
        /// Gets or sets the user principal.
        /// </summary>
        /// <value>The user principal.</value>
        [DataMember]
        public UserPrincipal UserPrincipal { get; set; }

        /// <summary>
        ///  Gets or sets the required attributes of this user principal.
        /// </summary>
        /// <value>The attributes.</value>
        [DataMember]
        public string[] Attributes { get; set; }
    }
}
