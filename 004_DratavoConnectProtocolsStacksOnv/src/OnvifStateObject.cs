/*
 * Provides the single process-wide ONVIF state: a private constructor plus the static Instance. It
 * holds the alert interval, the firmware update timings and the per-device settings stored in the
 * base class's ApiSettingsDictionary.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Onvif.Utilities;

namespace Dratavo.Connect.Protocols.Stacks.Onvif;

public class OnvifStateObject : BaseStateObject<OnvifApi, OnvifSettings, BaseClusterSettingsNG>
{
	public const string OnvifHttpClientName = "OnvifHttpClient";

	public static OnvifStateObject Instance { get; } = new();

	/// <summary>
	/// 300000 ms is five minutes.
	/// </summary>
	public int AlertIntervalInMs { get; set; } = 300000;

	private OnvifStateObject()
	{
	}

	public override ComponentType PaComponentType => ComponentType.OnvifPA;

	public int FirmwareUpdateVersionCheckIntervalInSeconds { get; set; }
	public int FirmwareUpdateVersionCheckTimeoutInSeconds { get; set; }
	public int FirmwareUpdateTimeWaitBeforeCheckMs { get; set; }
	public int FirmwareUploadTransportTimeoutSec { get; set; }

	/// <summary>
	/// A non-empty MAC address is matched first, ignoring case, against every stored OnvifSettings
	/// regardless of apiId. If nothing matches, the lookup falls back to the (apiId, ipAddr) key
	/// and returns null when that key is absent.
	/// </summary>
	public OnvifSettings FindSettingsByMacAddrOrIp(string apiId, string macAddr, string ipAddr)
	{
		if (!string.IsNullOrEmpty(macAddr) && ApiSettingsDictionary.Values.OfType<OnvifSettings>().
				FirstOrDefault(x => macAddr.Equals(x.MacAddr, StringComparison.OrdinalIgnoreCase)) is { } settings)
		{
			return settings;
		}

		ApiSettingsDictionary.TryGetValue((apiId, ipAddr), out var settings1);
		// If the stored value is some other settings type, this cast throws InvalidCastException.
		return (OnvifSettings)settings1;
	}
}
