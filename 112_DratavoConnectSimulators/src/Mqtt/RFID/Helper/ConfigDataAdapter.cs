/*
 * Merges an incoming desired-configuration payload into a JSON state object, for the keys
 * "ethConfig" and "epConfig" only. The public method dispatches on the key to a handler. Each
 * handler deserializes the payload into a typed model and keeps just one sub-object from it. It
 * writes a fresh wrapper into the state only when nothing is stored yet or the stored sub-object's
 * JSON text differs. The state is changed in place and the same instance is returned, untouched
 * for any other key.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

using Dratavo.Connect.Simulators.Zebra.RFID.Model;

namespace Dratavo.Connect.Simulators.Mqtt.RFID.Helper
{
    public class ConfigDataAdapter
    {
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
                default:
                    return currentState;
            }

            return currentState;
        }

        private void HandleEthConfig(JsonNode payloadNode, JsonObject currentState)
        {
            // Round-tripping through the typed model drops payload properties the model does not
            // map, so only interfaceDetails reaches the state.
            var desired = JsonSerializer.Deserialize<EthConfig>(payloadNode.ToString());

            var newEthConfig = new JsonObject
            {
                ["interfaceDetails"] = JsonSerializer.SerializeToNode(desired.InterfaceDetails)
            };

            if (currentState.TryGetPropertyValue("ethConfig", out var existing))
            {
                var existingInterfaceDetails = existing["interfaceDetails"].ToString();
                var newInterfaceDetails = JsonSerializer.SerializeToNode(desired.InterfaceDetails).ToString();

                // The comparison is on JSON text, so equal values in a different property order
                // count as a change and replace the stored entry.
                if (existingInterfaceDetails != newInterfaceDetails)
                    currentState["ethConfig"] = newEthConfig;
            }
            else
                currentState["ethConfig"] = newEthConfig;
        }

        private void HandleEpConfig(JsonNode payloadNode, JsonObject currentState)
        {
            // Same flow as the Ethernet handler, but keeps only the configuration sub-object under
            // "epConfig".
            var desired = JsonSerializer.Deserialize<EpConfig>(payloadNode.ToString());

            var newEpConfig = new JsonObject
            {
                ["configuration"] = JsonSerializer.SerializeToNode(desired.Configuration)
            };

            if (currentState.TryGetPropertyValue("epConfig", out var existing))
            {
                var existingConfiguration = existing["configuration"].ToString();
                var newConfiguration = JsonSerializer.SerializeToNode(desired.Configuration).ToString();

                if (existingConfiguration != newConfiguration)
                    currentState["epConfig"] = newEpConfig;
            }
            else
            {
                currentState["epConfig"] = newEpConfig;
            }
        }
    }
}
