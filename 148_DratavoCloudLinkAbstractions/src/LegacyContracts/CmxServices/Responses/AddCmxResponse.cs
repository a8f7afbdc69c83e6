using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Responses
{
    /// <summary>
    /// Represents the response for AddCmxResponse.
    /// </summary>
    [DataContract]
    public class AddCmxResponse
    {
        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        /// <value>
        /// The token.
        /// </value>
        [DataMember]
        public string Token { get; set; }
    }
}
