using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    /// <summary>
    /// Represents a request related to a group principal.
    /// </summary>
    [DataContract]
    [KnownType(typeof(GroupPrincipal))]
    public class GroupPrincipalRequest : RoutableRequest
    {
        /// <summary>
        /// Gets or sets the group principal.
        /// </summary>
        /// <value>The group principal.</value>
        [DataMember]
        public GroupPrincipal GroupPrincipal { get; set; }

        /// <summary>
        ///  Gets or sets the required attributes of this group principal.
        /// </summary>
        /// <value>The attributes.</value>
        [DataMember]
        public string[] Attributes { get; set; }
    }
}
