using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    /// <summary>
    /// Represents the request for LdapConnectionInfo.
    /// </summary>
    [DataContract]
    public class LdapConnectionInfoRequest
    {
        /// <summary>
        /// Gets or sets the LDAP connection information.
        /// </summary>
        /// <value>
        /// The LDAP connection information.
        /// </value>
        [DataMember]
        public LdapConnectionInfo LdapConnectionInfo { get; set; }
    }
}
