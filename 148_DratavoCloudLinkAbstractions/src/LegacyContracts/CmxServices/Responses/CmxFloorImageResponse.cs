using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Responses
{
    /// <summary>
    /// Represents the response for the floor image.
    /// </summary>
    [DataContract]
    public class CmxFloorImageResponse
    {
        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        [DataMember]
        public byte[] ImageContent { get; set; }
    }
}
