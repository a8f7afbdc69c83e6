/*
 * Device properties that charts can use, written to JSON by name in both serializers.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.IoT.ManagementServer.WebEntities.ChartEntities
{
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ConnectProperty
    {
        None,

        Status,

        DeviceType,

        ProtocolAdapter,

        ProtocolInstance,

        ConnectionStatus,

        ComplianceStatus,

        NewFirmwareAvailable,

        /// <summary>
        /// Date properties start at 100, which keeps them numerically apart from the properties
        /// numbered 0 through 7.
        /// </summary>
        ApprovalDate = 100,

        DiscoverDate,

        LastUpdate,

        LastSeenTime,

        LastConnectionUpdateTime,

        LastConnectionCheckTime
    }
}
