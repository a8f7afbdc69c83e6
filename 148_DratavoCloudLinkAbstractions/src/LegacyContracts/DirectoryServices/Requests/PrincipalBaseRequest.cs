using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    /// <summary>
    /// Represents a request related to a principal base.
    /// </summary>
    [DataContract]
    [KnownType(typeof(UserPrincipal))]
    [KnownType(typeof(GroupPrincipal))]
    public class PrincipalBaseRequest : RoutableRequest
    {
        /// <summary>
        /// Gets or sets the PrincipalBase.
        /// </summary>
        /// <value>The PrincipalBase.</value>
        [DataMember]
        public PrincipalBase PrincipalBase { get; set; }

        /// <summary>
        ///  Gets or sets the required attributes of this principal base.
        /// </summary>
        /// <value>The attributes.</value>
        [DataMember]
        public string[] Attributes { get; set; }
    }
}
