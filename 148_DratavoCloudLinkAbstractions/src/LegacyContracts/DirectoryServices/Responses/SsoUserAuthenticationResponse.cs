namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A response object that encapsulates the result of an SSO user authentication.
    /// </summary>
    [DataContract]
    public class SsoUserAuthenticationResponse
    {
        /// <summary>
        /// Gets or sets the <see cref="PrincipalAttributeCollection"/> of the SSO authentication result..
        /// </summary>
        [DataMember]
        public PrincipalAttributeCollection PrincipalAttributeCollection { get; set; }
    }
}
