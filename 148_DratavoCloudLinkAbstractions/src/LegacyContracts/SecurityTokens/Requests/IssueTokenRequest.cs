namespace Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens.Requests
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that represents an issue token request.
    /// </summary>
    [DataContract]
    public class IssueTokenRequest : RoutableRequest
    {
        /// <summary>
        /// Gets or sets the issuer address.
        /// </summary>
        [DataMember]
        public Uri IssuerAddress { get; set; }

        /// <summary>
        /// Gets or sets the target address.
        /// </summary>
        [DataMember]
        public Uri TargetAddress { get; set; }

        /// <summary>
        /// Gets or sets the user domain.
        /// </summary>
        [DataMember]
        public string UserDomain { get; set; }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the user password.
        /// </summary>
        [DataMember]
        public string UserPassword { get; set; }
    }
}
