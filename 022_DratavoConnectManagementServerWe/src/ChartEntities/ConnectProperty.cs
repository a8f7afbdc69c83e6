using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using McJson = System.Text.Json.Serialization.JsonConverterAttribute;
using McStringEnumConverter = System.Text.Json.Serialization.JsonStringEnumConverter;

namespace Dratavo.Connect.ManagementServer.WebEntities.ChartEntities
{
    /// <summary>
    /// Connect properties supported in the canvas framework
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [McJson(typeof(McStringEnumConverter))]
    public enum ConnectProperty
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Approval status
        /// </summary>
        Status = 1,

        /// <summary>
        /// Device type
        /// </summary>
        DeviceType = 2,

        /// <summary>
        /// Protocol adapter
        /// </summary>
        ProtocolAdapter = 3,

        /// <summary>
        /// Protocol instance
        /// </summary>
        ProtocolInstance = 4,

        /// <summary>
        /// Device connection status
        /// </summary>
        ConnectionStatus = 5,

        /// <summary>
        /// Device compliance status
        /// </summary>
        ComplianceStatus = 6,

        /// <summary>
        /// New firmware available
        /// </summary>
        NewFirmwareAvailable = 7,

        /// <summary>
        /// Approval date
        /// </summary>
        ApprovalDate = 100,

        /// <summary>
        /// Discover date
        /// </summary>
        DiscoverDate = 101,

        /// <summary>
        /// Last system update
        /// </summary>
        LastUpdate = 102,

        /// <summary>
        /// Last time seen online
        /// </summary>
        LastSeenTime = 103,

        /// <summary>
        /// Last connection status update
        /// </summary>
        LastConnectionUpdateTime = 104,

        /// <summary>
        /// Last connection status check
        /// </summary>
        LastConnectionCheckTime = 105
    }
}
