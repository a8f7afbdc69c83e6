/*
 * Envelope for each MQTT payload sent or received here: kind, sender, recipient, a free-form JSON
 * resource, and a transaction id that pairs replies with requests.
 */
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Simulators.Mqtt.Printers
{
    public class Message
    {
        public string Id { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public JToken Resource { get; set; }
        public string TransactionId { get; set; }
    }
}
