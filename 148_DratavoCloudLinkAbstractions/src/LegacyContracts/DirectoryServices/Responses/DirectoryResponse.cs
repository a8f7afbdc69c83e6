namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A response object encapsulates an password validation token.
    /// </summary>
    [DataContract]
    public class DirectoryResponse
    {
        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        [DataMember]
        public string Token { get; set; }
    }
}
