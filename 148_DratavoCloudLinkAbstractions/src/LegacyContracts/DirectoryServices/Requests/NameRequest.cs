using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    /// <summary>
    /// Represents a request by name.
    /// </summary>
    [DataContract]
    public class NameRequest : RoutableRequest
    {
        /// <summary>
        /// The name
        /// </summary>
        /// <value>The name</value>
        [DataMember]
        public string Name { get; set; }
    }
}
