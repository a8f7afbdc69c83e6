namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// An <see cref="GroupPrincipal"/> response object.
    /// </summary>
    [DataContract]
    public class GroupPrincipalsResponse
    {
        /// <summary>
        /// Gets or sets the group principals.
        /// </summary>
        [DataMember]
        public IEnumerable<GroupPrincipal> GroupPrincipals { get; set; }
    }
}
