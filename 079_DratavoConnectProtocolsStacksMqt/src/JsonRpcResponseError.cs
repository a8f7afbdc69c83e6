/*
 * Models a JSON-RPC error object: an integer code, a message and optional JSON data.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

using Dratavo.Connect.Protocols.Stacks.MqttRpc.Utilities;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc;

public class JsonRpcResponseError
{
	[JsonConstructor]
	public JsonRpcResponseError()
	{

	}

	public JsonRpcResponseError(int code, string message, JsonNode data = null)
	{
		Code = code;
		Message = message;
		Data = data;
	}

	/// <summary>
	/// Converts the enum to its integer value and delegates to the main constructor.
	/// </summary>
	public JsonRpcResponseError(JsonRpcErrorCode code, string message, JsonNode data = null) : this((int)code, message, data) { }

	/// <summary>
	/// The capitalized names apply when writing. Reading other casing depends on case-insensitive
	/// options.
	/// </summary>
	[JsonPropertyName("Code")]
	public int Code { get; set; }

	[JsonPropertyName("Message")]
	public string Message { get; set; }

	[JsonPropertyName("Data")]
	public JsonNode Data { get; set; }
}
