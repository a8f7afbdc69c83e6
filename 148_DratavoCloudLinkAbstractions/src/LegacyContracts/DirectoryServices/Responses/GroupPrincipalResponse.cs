namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A <see cref="GroupPrincipal"/> response object.
    /// </summary>
    [DataContract]
    public class GroupPrincipalResponse
    {
        /// <summary>
        /// Gets or sets the group principal.
        /// </summary>
        [DataMember]
        public GroupPrincipal GroupPrincipal { get; set; }
    }
}
