using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common.Mqtt;

namespace Dratavo.Connect.Simulators.Zebra.RFID.Model
{
    /// <summary>
    /// A command sent to the reader: {"command": ..., "command_id": ..., "payload": {...}}; the
    /// payload's meaning depends on the command.
    /// </summary>
    public class RequestMessage
    {
        [JsonPropertyName("command")]
        public string Command { get; set; }

        [JsonPropertyName("command_id")]
        public string RequestId { get; set; }

        [JsonPropertyName("payload")]
        public JsonNode ConfigData { get; set; }

        /// <summary>install_certificate: {"type": ..., "url": [{"key", "value"}]}.</summary>
        [JsonIgnore]
        public JsonNode CertDetails => ConfigData;

        /// <summary>set_os: the payload as JSON text ({"url": ...}).</summary>
        [JsonIgnore]
        public string OSUpdateDetail => ConfigData?.ToJsonString();

        /// <summary>delete_wifi_profile: {"essid": ...}.</summary>
        [JsonIgnore]
        public JsonNode WifiProfileInfo => ConfigData;
    }

    /// <summary>
    /// The reader's answer to a command, published on its response topic.
    /// </summary>
    public class ResponseMessage : Message
    {
        [JsonPropertyName("command")]
        public string Command { get; set; }

        [JsonPropertyName("command_id")]
        public string RequestId { get; set; }

        [JsonPropertyName("apiVersion")]
        public string ApiVersion { get; set; }

        [JsonPropertyName("response")]
        public JsonNode Response { get; set; }

        /// <summary>get_config: the current configuration; set_config: the applied payload.</summary>
        [JsonPropertyName("payload")]
        public JsonNode CurrentConfig { get; set; }

        [JsonIgnore]
        public JsonNode CfgResponse { get => CurrentConfig; set => CurrentConfig = value; }

        /// <summary>get_wifi: the saved profiles.</summary>
        [JsonIgnore]
        public JsonNode WifiProfiles { get => CurrentConfig; set => CurrentConfig = value; }
    }

    /// <summary>Result code and text of a command (0 success, 1 accepted, others errors).</summary>
    public class Response
    {
        [JsonPropertyName("code")]
        public int Code { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }
    }

    public class OSUpdateDetail
    {
        [JsonPropertyName("url")]
        public string Url { get; set; }
    }

    /// <summary>Connection state the reader publishes on connect and as its last will.</summary>
    public class RFIDConnectMessage
    {
        [JsonPropertyName("connectionState")]
        public string ConnectionState { get; set; }

        [JsonPropertyName("timestamp")]
        public DateTime? Timestamp { get; set; }

        [JsonPropertyName("deviceModel")]
        public string DeviceModel { get; set; }

        [JsonPropertyName("deviceSerialNo")]
        public string DeviceSerialNo { get; set; }

        [JsonPropertyName("apiVersion")]
        public double ApiVersion { get; set; }

        [JsonPropertyName("mqttVersion")]
        public double MqttVersion { get; set; }
    }

    /// <summary>An alert raised inside the simulator; published as an AlertMessage.</summary>
    public class RFIDAlert : Alert
    {
        public string Id { get; set; }
        public DateTime Timestamp { get; set; }
        public string Type { get; set; }
        public string Priority { get; set; }
        public string MessageID { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Alert or notification event published on the reader's event topic.</summary>
    public class AlertMessage : Message
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonPropertyName("messageId")]
        public string MessageID { get; set; }

        [JsonPropertyName("priority")]
        public string Priority { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }
    }
}
