namespace Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens.Responses
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that represents an issue token service response.
    /// </summary>
    [DataContract]
    public class IssueTokenResponse
    {
        /// <summary>
        /// Gets or sets the security token.
        /// </summary>
        [DataMember]
        public string Token { get; set; }
    }
}
