using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim;


/// <summary>
/// The JsonPropertyName attributes fix the wire names. Properties can be renamed freely, but
/// changing an attribute string changes the JSON that peers read and write.
/// </summary>
public class Settings
{
	[JsonPropertyName("Timeout")]
	public int? Timeout { get; set; }

	[JsonPropertyName("Darkness")]
	public double? darkness { get; set; } = 50;

	[JsonPropertyName("PrintSpeed")]
	public double? printSpeed { get; set; } = 100;

	[JsonPropertyName("LabelLength")]
	public double? labelLength { get; set; } = 100;

	[JsonPropertyName("LabelWidth")]
	public double? labelWidth { get; set; } = 100;

	[JsonPropertyName("SensorMark")]
	public SettingsSensorMark? sensorMark { get; set; } = SettingsSensorMark.MARKI;

	[JsonPropertyName("FeedSpeed")]
	public double? feedSpeed { get; set; } = 1;

	[JsonPropertyName("PowerOffTimeout")]
	public double? powerOffTimeout { get; set; } = 30;

	[JsonPropertyName("ShutDownTemperatureMax")]
	public double? shutDownTemperatureMax { get; set; } = 60;

	/// <summary>
	/// The minimum is negative, so this must stay a signed type.
	/// </summary>
	[JsonPropertyName("ShutDownTemperatureMin")]
	public double? shutDownTemperatureMin { get; set; } = -30;

	[JsonPropertyName("HeadResolution")]
	public double? headResolution { get; set; } = 300;

	[JsonPropertyName("EnableUserLabel")]
	public bool? enableUserLabel { get; set; } = false;

	[JsonPropertyName("UsePeeler")]
	public bool? usePeeler { get; set; } = false;

	[JsonPropertyName("RibbonActive")]
	public bool? ribbonActive { get; set; } = false;

	[JsonPropertyName("RfidEnabled")]
	public bool? rfidEnabled { get; set; } = false;

	public static Settings FromJson(string data)
	{
		// Returns null when the input is the JSON literal null. Throws on a null string or
		// malformed JSON.
		return JsonSerializer.Deserialize<Settings>(data, SerializerSettings.Settings);
	}

	public string ToJson()
	{
		return JsonSerializer.Serialize(this, SerializerSettings.Settings);
	}


}
