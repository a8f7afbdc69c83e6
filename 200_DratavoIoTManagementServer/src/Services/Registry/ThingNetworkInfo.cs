using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.Services.Registry
{
    /// <summary>
    /// Class that represents ThingNetworkInfo as returned from Device Registry things/info endpoint.
    /// </summary>
    public class ThingNetworkInfo
    {
        /// <summary>
        /// Start ID for the specific device in the Registry.
        /// </summary>
        [JsonPropertyName("thingDataId")]
        public long ThingDataId { get; set; }

        /// <summary>
        /// UID of the device.
        /// </summary>
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        /// <summary>
        /// Timestamp of the device that refreshed the device information the last time.
        /// </summary>
        [JsonPropertyName("lastSetDataFromThing")]
        public DateTimeOffset? LastSetDataFromThing { get; set; }

        /// <summary>
        ///  Gets or sets the ThingInfo device data.
        /// </summary>
        [JsonPropertyName("thingInfo")]
        public ThingInfo ThingInfo { get; set; }


        /// <inheritdoc />
        public override string ToString()
        {
            // The time is formatted without an offset, so log readers see the stored clock time
            // without its zone.
            return $"uuid:{Uuid} {ThingInfo} from {LastSetDataFromThing?.ToString("yyyy-MM-dd HH:mm:ss")}";
        }
    }
}
