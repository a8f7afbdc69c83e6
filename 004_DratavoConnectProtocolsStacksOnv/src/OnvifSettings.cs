using System.Text.Json.Serialization;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.Connect.Protocols.Stacks.Onvif;

/// <summary>
/// Holds per-device ONVIF settings. Only UseHttps and MacAddr are serialized to JSON; the time
/// delta, the scheme and the last alert time exist only in memory. Parser lookups can read
/// UseHttps, Scheme and MacAddr. Only UseHttps can be set from a string here; every other key,
/// MacAddr included, is passed to the base class.
/// </summary>
public class OnvifSettings : SettingsNG
{
	[JsonPropertyName("UseHttps")]
	public bool UseHttps { get; set; }


	[JsonPropertyName("MacAddr")]
	public string MacAddr { get; set; }

	/// <summary>
	/// Last known delta between peripheral agent time and device time
	/// </summary>
	[JsonIgnore]
	public TimeSpan? DeviceTimeDelta { get; set; }

	/// <summary>
	/// Returns "http" if UseHttps is false otherwise returns "https".
	/// </summary>
	[JsonIgnore]
	public string Scheme => UseHttps ? "https" : "http";

	/// <summary>
	/// Starts at DateTime.MinValue, which is earlier than any real alert time.
	/// </summary>
	[JsonIgnore]
	public DateTime LastAlertTime { get; set; } = DateTime.MinValue;

	public override object GetObjectValue(string key) => key switch
	{
		null => null,
		nameof(UseHttps) => UseHttps,
		nameof(Scheme) => Scheme,
		nameof(MacAddr) => MacAddr,
		_ => base.GetObjectValue(key)
	};

	public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
	{
		switch (key)
		{
			case null:
				return false;
			case nameof(UseHttps):
				// bool.TryParse ignores case, so "True" and "false" both work. Text such as "1"
				// fails, returns false and leaves UseHttps unchanged.
				if (!bool.TryParse(value, out var useHttps))
				{
					return false;
				}
				UseHttps = useHttps;
				break;
			default:
				return base.TrySetValue(key, value, canAddNewItem);
		}

		return true;
	}
}
