namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A <see cref="UserPrincipal"/> response object.
    /// </summary>
    [DataContract]
    public class UserPrincipalResponse
    {
        /// <summary>
        /// Gets or sets the user principal.
        /// </summary>
        [DataMember]
        public UserPrincipal UserPrincipal { get; set; }
    }
}
