/*
 * Payload shapes for the Connect protocol: ConnectMessage carries a free-form JSON Resource and a
 * transaction id, and ConnectAlert carries a type, priority and timestamp.
 */
using System.Text.Json.Nodes;

namespace Dratavo.IoT.Simulators.Common.MQTT;

public class ConnectMessage : Message {
    public string Id { get; set; }

    public string From { get; set; }

    public string To { get; set; }

    public JsonNode Resource { get; set; }

    public string TransactionId { get; set; }
}

public class ConnectAlert : Alert {
    public string Id { get; set; }

    public string Description { get; set; }

    public string Type { get; set; }

    public int Priority { get; set; }

    public DateTime Timestamp { get; set; }
}
