using Newtonsoft.Json;

namespace Dratavo.IoT.Protocols.Utilities.Messages
{
    /// <summary>
    /// This class mainly has the basic property information of the discovered device.
    /// This property information will be attached with all the payload (telemetry/attributes/RPCResponses) 
    /// that goes to the platform from the adapter. 
    /// </summary>
    public class DiscoveredDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiscoveredDevice"/> class.
        /// </summary>
        /// <param name="deviceId">device id</param>
        /// <param name="deviceType">device type.</param>
        public DiscoveredDevice(string deviceId, string deviceType)
        {
            // Neither value is checked, so null or empty id and type are stored and serialized as
            // they are.
            this.Id = deviceId;
            // The setters are protected, so only this constructor or a subclass can change the
            // identity once it is created.
            this.Type = deviceType;
        }

        /// <summary>
        /// Device id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; protected set; }

        /// <summary>
        /// Device type.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; protected set; }
    }
}
