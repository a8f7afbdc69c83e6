/*
 * A simulated device built on Simulator. AddDevice creates one with a random id and fresh info,
 * settings and directory objects, and InitDevice then fills in model, host name, address and
 * active interface. UpdateSettings copies the non-null DTO values onto the current settings by
 * property name. SendDeviceErrorConditionAlert toggles the battery level between 0 and 100 and
 * logs the alert.
 */
using Dratavo.IoT.Simulators.Common.Telrivia.DTO;
using System;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class SatoDevice : Simulator
	{
		public const string NAME = "GenericSatoSimulator";
		/// <summary>
		/// Used for deserialization; it leaves SatoInfo and SatoSetting null until the JSON sets
		/// them, while SatoDirectory takes its initializer value.
		/// </summary>
		[JsonConstructor]
		public SatoDevice() { }

		/// <summary>
		/// Private, so callers get an initialized device through AddDevice.
		/// </summary>
		private SatoDevice(string deviceId) :  base(deviceId, NAME)
		{
			SatoInfo = new SatoInfo();
			SatoSetting = new SatoSettings();
			SatoDirectory = new SatoDirectory();
			// Makes the reported serial equal the device id.
			SatoInfo.GeneralInfo.Serial = deviceId;
			this.deviceId = deviceId;
		}
		public SatoInfo SatoInfo { get; set; }
		public SatoSettings SatoSetting { get; set; }
		public SatoDirectory SatoDirectory { get; set; } = new SatoDirectory();

		public static SatoDevice AddDevice()
		{
			return new SatoDevice(Guid.NewGuid().ToString());
		}

		/// <summary>
		/// Works through SatoInfo, which the id constructor creates. A wifi value of true gives
		/// WIFI as the current interface, and false gives LAN.
		/// </summary>
		public void InitDevice(string deviceType, string ipAddress, bool wifi, string fqdn)
		{
			this.SatoInfo.GeneralInfo.Model = deviceType;
			this.SatoInfo.GeneralInfo.Fqdn = fqdn;
			this.SatoInfo.Network.Ipaddress = ipAddress;
			this.SatoInfo.Status.Interface.ActiveNetwork.CurrentInterface = wifi ? "WIFI": "LAN";
		}

		public void UpdateFirmwareVersion()
		{
			float currentVersion;

			// Parses with the current culture: with a dot separator, 2.5 becomes 3.5, while a
			// dotted three-part version fails, is logged and leaves the value unchanged.
			if (!float.TryParse(firmwareVersion, out currentVersion))
			{
				Logger.Error("Could not parse firmware version");
				return;
			}

			firmwareVersion = (currentVersion + 1).ToString();
		}

		public SatoSettings UpdateSettings(SatoSettingsDTO newSettings)
		{
			// A null DTO value means not given and leaves that setting untouched.
			var properties = typeof(SatoSettingsDTO).GetProperties();
			foreach (var property in properties)
			{
				try
				{
					var value = property.GetValue(newSettings);
					if (value != null)
					{
						// Matches by name: a name missing on SettingsDetails makes GetProperty
						// return null and SetValue throw, as does a type mismatch; the catch logs
						// it and the loop goes on to the next property.
						SatoSetting.SettingsDetails.GetType().GetProperty(property.Name)
						.SetValue(SatoSetting.SettingsDetails, value);
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Failed to update setttings");
				}
			}
			return SatoSetting;
		}

		public override void SendDeviceErrorConditionAlert()
		{
			// A level of 0 counts as a clear and becomes 100; any other level, such as 40, becomes
			// 0 and is logged without Clear.
			bool clear = this.SatoInfo.Status.BatteryStatus.BatteryLevel == 0;
			this.SatoInfo.Status.BatteryStatus.BatteryLevel = this.SatoInfo.Status.BatteryStatus.BatteryLevel == 0 ? 100 : 0;
			var s = clear ? "Clear" : "";
			Logger.Information("Sending Battery Low Error {ClearStatus} alerts on device : {DeviceId}", s, this.deviceId);
		}

		/// <summary>
		/// Static logger whose context is the declaring type, found through reflection.
		/// </summary>
		private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
