/*
 * Runs a simulated ZD-model printer on MqttRpcDevice, typing the base State as StateZd and pairing
 * each device id with a persister named by NAME. GetDeviceState answers a query by serializing the
 * whole state and copying back only the requested keys. Settings changes go to the base as
 * StateZd, whatever type argument the caller gives.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.MqttRpc.Zebra.Model;
using State = Dratavo.Connect.Simulators.MqttRpc.Zebra.Model.State;

namespace Dratavo.Connect.Simulators.MqttRpc.Zebra
{
    public class MqttRpcZD : MqttRpcDevice
    {
        [Newtonsoft.Json.JsonIgnore]
        public const string NAME = "MqttZebraSimulatorZD";

        [JsonPropertyName("State")]
        public new StateZd State { get => (StateZd)base.State; set => base.State = value; }
        /// <summary>
        /// Only this constructor creates a state; the deviceId constructor relies on
        /// deserialization to fill State through its property.
        /// </summary>
        public MqttRpcZD()
        {
            DeviceId = Guid.NewGuid().ToString();
            State = new();
            persister = new(DeviceId, NAME);
        }

        [JsonConstructor]
        public MqttRpcZD(string deviceId)
        {
            DeviceId = deviceId;
            persister = new(deviceId, NAME);
        }

        public override State GenerateState() =>
            new StateZd()
            {
                interface_network_active_ip_addr = SettingsHelper.NetworkManager.GetIpAddress()
            };

        internal override JsonObject GetDeviceState(JsonNode requestedProps)
        {
            var json = JsonNode.Parse(MessageSerializer<StateZd>.SerializeToJson(State))!;
            // Only the keys of the request are read and their values are ignored; a request that
            // is not a JSON object makes AsObject throw.
            var props = requestedProps.AsObject().Select(prop => prop.Key).ToList();
            var response = new JsonObject();
            foreach (var key in props)
            {
                if (json.TryGetPropertyValue(key, out JsonNode? node))
                {
                    // Each value is returned as text, so a bool comes back as "true"; keys the
                    // state does not have are skipped.
                    response.Add(key, JsonValue.Create(node!.ToString())!);
                }
            }
            return response;
        }

        internal override async Task<bool> ChangeDeviceSettingsAsync<T>(JsonNode newState)
        {
            return await base.ChangeDeviceSettingsAsync<StateZd>(newState).ConfigureAwait(false);
        }
    }
}
