using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Service.Device.RestApi.Models
{
    /// <summary>
    /// This class defines the common format for remote control responses.
    /// </summary>
    [DataContract]
    public class RemoteControlModel
    {
        /// <summary>
        /// The URI of the remote control endpoint.
        /// </summary>
        [DataMember(Name = "uri")]
        public string Uri { get; set; }

        /// <summary>
        /// The response data for a successful remote control query (since errors are returned in the error property).
        /// </summary>
        [DataMember(Name = "data")]
        public object Data { get; set; }

        /// <summary>
        /// Error details if the query was invalid or otherwise unsuccessful.
        /// </summary>
        [DataMember(Name = "error")]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ErrorData Error { get; set; }
    }
}
