using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Responses
{
    /// <summary>
    /// Represents the response for CmxResponse.
    /// </summary>
    [DataContract]
    public class CmxResponse
    {
        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        [DataMember]
        public string Content { get; set; }
    }
}
