using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses
{
    /// <summary>
    /// Represents the response with the requested string.
    /// </summary>
    [DataContract]
    public class StringValueResponse
    {
        /// <summary>
        /// Gets or sets the string value.
        /// </summary>
        /// <value>The value.</value>
        [DataMember]
        public string Value { get; set; }
    }
}
