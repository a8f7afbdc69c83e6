using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim;

/// <summary>
/// Every flag defaults to false, so a partial JSON update leaves unmentioned warnings cleared
/// rather than null.
/// </summary>
public class Warning
{
	[JsonPropertyName("UnknownHead")]
	public bool? unknownHead { get; set; } = false;

	[JsonPropertyName("HeadError")]
	public bool? headError { get; set; } = false;

	[JsonPropertyName("CleanReqHead")]
	public bool? cleanReqHead { get; set; } = false;

	[JsonPropertyName("ChangeReqPlaten")]
	public bool? changeReqPlaten { get; set; } = false;

	[JsonPropertyName("ChangeReqCutter")]
	public bool? changeReqCutter { get; set; } = false;

	[JsonPropertyName("ChangeBattery")]
	public bool? changeBattery { get; set; } = false;

	[JsonPropertyName("BufferNearFull")]
	public bool? bufferNearFull { get; set; } = false;

	[JsonPropertyName("ChassisDamage")]
	public bool? chassisDamage { get; set; } = false;

	[JsonPropertyName("RibbonNearStop")]
	public bool? ribbonNearStop { get; set; } = false;

	[JsonPropertyName("RibbonReachedEnd")]
	public bool? ribbonReachedEnd { get; set; } = false;



	public static Warning FromJson(string data)
	{
		// Returns null for the JSON literal null, and throws on malformed input.
		return JsonSerializer.Deserialize<Warning>(data, SerializerSettings.Settings);
	}

	public string ToJson()
	{
		return JsonSerializer.Serialize(this, SerializerSettings.Settings);
	}

}
