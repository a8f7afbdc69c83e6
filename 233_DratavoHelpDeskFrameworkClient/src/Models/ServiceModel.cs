using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.Models
{
    /// <summary>
    /// A service of the host and its state, as the service manager reports it.
    /// </summary>
    [DataContract]
    public class ServiceModel
    {
        [DataMember(Name = "serviceId")]
        public string ServiceId { get; set; }

        /// <summary>
        /// The name of the service's status (Started, Stopped, ...).
        /// </summary>
        [DataMember(Name = "serviceStatus")]
        public string ServiceStatus { get; set; }

        [DataMember(Name = "serviceUri")]
        public string ServiceUri { get; set; }

        [DataMember(Name = "hasPublicApi")]
        public bool HasPublicApi { get; set; }
    }
}
