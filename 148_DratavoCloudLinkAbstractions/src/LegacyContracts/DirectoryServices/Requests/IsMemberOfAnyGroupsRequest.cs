using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    /// <summary>
    /// Represents the request for IsMemberOfAnyGroups
    /// </summary>
    [DataContract]
    public class IsMemberOfAnyGroupsRequest : RoutableRequest
    {
        /// <summary>
        /// The UserPrincipal
        /// </summary>
        /// <value>The UserPrincipal</value>
        [DataMember]
        public UserPrincipal UserPrincipal { get; set; }

        /// <summary>
        /// Gets or sets the groups sids.
        /// </summary>
        /// <value>The groups sids.</value>
        [DataMember]
        public string[] GroupSids { get; set; }
    }
}
