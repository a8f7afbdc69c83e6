/*
 * Describes one simulated device (id, TLS flag, port) for JSON and forwards events from its TCP
 * server to callbacks, adding the device id to each call.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common.JsonExtensions;
using Dratavo.Connect.Simulators.Tcp.TcpServer;

namespace Dratavo.Connect.Simulators.Tcp
{
    public class TcpDevice
    {
        [JsonIgnore]
        public const string NAME = "TcpSimulator";

        /// <summary>
        /// The C# property is lower-case, but it is read and written as "DeviceId" in JSON.
        /// </summary>
        [JsonPropertyName("DeviceId")]
        [DisallowNull("DeviceId")]
        [JsonRequired]
        public string deviceId { get; set; }

        [JsonPropertyName("IsTls")]
        [JsonRequired]
        public bool IsTls { get; set; }

        [JsonPropertyName("Port")]
        [JsonRequired]
        public int Port { get; set; }

        [JsonIgnore]
        public ITcpServer TcpServer { get; set; }

        [JsonConstructor]
        public TcpDevice() { }

        /// <summary>
        /// TcpServer must be assigned before either subscribe method is called. Each call adds
        /// another handler, and the handler reads deviceId when the event fires, not when it
        /// subscribes.
        /// </summary>
        public void SubscribeToReceived(Action<string, byte[], long, long> callback)
        {
            TcpServer.Received += (content, offset, length) =>
            {
                callback(deviceId, content, offset, length);
            };
        }

        public void SubscribeToDisconnected(Action<string> callback)
        {
            TcpServer.Disconnected += () =>
            {
                callback(deviceId);
            };
        }
    }
}
