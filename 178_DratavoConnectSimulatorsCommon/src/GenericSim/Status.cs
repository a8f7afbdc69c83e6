using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim;
/// <summary>
/// Defaults describe a freshly started simulated printer. Any field missing from incoming JSON
/// keeps these values.
/// </summary>
public class Status
{

	[JsonPropertyName("LabelTaken")]
	public bool? labelTaken { get; set; } = false;

	[JsonPropertyName("Uptime")]
	public string uptime { get; set; } = "35 days, 20h, 27min";

	[JsonPropertyName("RibbonPercent")]
	public double? ribbonPercent { get; set; } = 100;

	[JsonPropertyName("TotalMediaDistance")]
	public double? totalMediaDistance { get; set; } = 5;

	[JsonPropertyName("TotalLabelCount")]
	public double? totalLabelCount { get; set; } = 2;

	[JsonPropertyName("PrinterHeadLife")]
	public double? printerHeadLife { get; set; } = 100;

	[JsonPropertyName("HeadWidth")]
	public double? headWidth { get; set; } = 100;

	public static Status FromJson(string data)
	{
		// Returns null for the JSON literal null. Callers must check before use.
		return JsonSerializer.Deserialize<Status>(data, SerializerSettings.Settings);
	}

	public string ToJson()
	{
		return JsonSerializer.Serialize(this, SerializerSettings.Settings);
	}
}
