using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    /// <summary>
    /// Represents a request by a Sid.
    /// </summary>
    [DataContract]
    public class SidRequest : RoutableRequest
    {
        /// <summary>
        /// Gets or sets the sid.
        /// </summary>
        /// <value>The sid.</value>
        [DataMember]
        public string Sid { get; set; }
    }
}
