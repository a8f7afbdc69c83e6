namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A <see cref="IEnumerable{UserPrincipal}"/> response object.
    /// </summary>
    [DataContract]
    public class UserPrincipalsResponse
    {
        /// <summary>
        /// Gets or sets the user principal.
        /// </summary>
        [DataMember]
        public IEnumerable<UserPrincipal> UserPrincipals { get; set; }
    }
}
