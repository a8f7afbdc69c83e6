/*
 * Describes one alert: identity, text, type, timestamp, extra JSON data, and error code and status
 * as strings.
 */
using System.Text.Json.Nodes;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc;

public class MqttRpcAlert
{
	public string Id { get; set; }

	public string Description { get; set; }

	public string Type { get; set; }

	public DateTime Timestamp { get; set; }

	public JsonNode Data { get; set; }

    public string ErrorCode { get; set; }

    public string ErrorStatus { get; set; }
}
