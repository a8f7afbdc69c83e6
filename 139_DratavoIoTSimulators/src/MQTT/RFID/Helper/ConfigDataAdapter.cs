/*
 * Merges an incoming configuration payload into a shared JSON state object, chosen by the setting
 * name. Only "ethConfig" and "epConfig" are acted on: the payload is deserialized to its model and
 * the relevant section is serialized again. The state entry is then replaced with a new object
 * holding just that section, when the entry is absent or its text differs. The same state instance
 * is mutated and returned.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.IoT.Simulators.Zebra.RFID.Model;

namespace Dratavo.IoT.Simulators.MQTT.RFID.Helper
{
    public class ConfigDataAdapter
    {
        /// <summary>
        /// currentState is modified in place, and every path returns that same reference, so
        /// callers may use either the argument or the result.
        /// </summary>
        public JsonObject CreateNewObjectBasedOnPayload(string key, JsonNode payloadNode, JsonObject currentState)
        {
            switch (key)
            {
                case "ethConfig":
                    HandleEthConfig(payloadNode, currentState);
                    break;
                case "epConfig":
                    HandleEpConfig(payloadNode, currentState);
                    break;
                // Any other key, such as "wifiConfig", leaves the state untouched.
                default:
                    return currentState;
            }

            return currentState;
        }

        private void HandleEthConfig(JsonNode payloadNode, JsonObject currentState)
        {
            // The stored section is rebuilt from the deserialized model rather than copied
            // straight from payloadNode.
            var payload = JsonSerializer.Deserialize<EthConfig>(payloadNode.ToString());
            
            var newObj = new JsonObject
            {
                ["interfaceDetails"] = JsonSerializer.SerializeToNode(payload.InterfaceDetails)
            };

            if (currentState.TryGetPropertyValue("ethConfig", out var ethConfigValue))
            {
                // The check compares serialized text, so a difference only in property order or
                // formatting still counts as a change and triggers replacement.
                var currentInterfaceDetails = ethConfigValue["interfaceDetails"].ToString();
                var newInterfaceDetails = JsonSerializer.SerializeToNode(payload.InterfaceDetails).ToString();
                if (currentInterfaceDetails != newInterfaceDetails)
                {
                    // The replacement object contains only interfaceDetails, so any other
                    // properties previously held under ethConfig are discarded.
                    currentState["ethConfig"] = newObj;
                }
            }
            else
            {
                currentState["ethConfig"] = newObj;
            }
        }

        private void HandleEpConfig(JsonNode payloadNode, JsonObject currentState)
        {
            var payload = JsonSerializer.Deserialize<EpConfig>(payloadNode.ToString());
            
            var newObj = new JsonObject
            {
                ["configuration"] = JsonSerializer.SerializeToNode(payload.Configuration)
            };

            // Follows the same rules as HandleEthConfig, with the configuration section in place
            // of interfaceDetails.
            if (currentState.TryGetPropertyValue("epConfig", out var epConfig))
            {
                var currentConfiguration = epConfig["configuration"].ToString();
                var newConfiguration = JsonSerializer.SerializeToNode(payload.Configuration).ToString();
                if (currentConfiguration != newConfiguration)
                {
                    currentState["epConfig"] = newObj;
                }
            }
            else
            {
                currentState["epConfig"] = newObj;
            }
        }
    }
}
