/*
 * Simulated printer that owns its info, settings and directory models and exposes operations that
 * mutate them. AddDevice builds a fully populated device with a new GUID. The parameterless JSON
 * constructor leaves SatoInfo and SatoSetting for the deserializer to fill, so InitDevice and the
 * alert method need those sections present.
 */
using System;
using System.Reflection;
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common.Sato.DTO;
using Serilog;

namespace Dratavo.Connect.Simulators.Common.Sato;

public class SatoDevice : Simulator
{
    public const string NAME = "GenericSatoSimulator";
    /// <summary>
    /// Only SatoDirectory gets a property initializer, so this path leaves SatoInfo and SatoSetting
    /// null unless JSON supplies them.
    /// </summary>
    [JsonConstructor]
    public SatoDevice()
    {
    }

    private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    public SatoInfo SatoInfo { get; set; }
    public SatoSettings SatoSetting { get; set; }
    public SatoDirectory SatoDirectory { get; set; } = new();

    /// <summary>
    /// Private, so callers create devices through AddDevice. The base constructor receives the id
    /// and the NAME constant.
    /// </summary>
    private SatoDevice(string deviceId) : base(deviceId, NAME)
    {
        SatoInfo = new SatoInfo();
        SatoSetting = new SatoSettings();
        SatoDirectory = new SatoDirectory();
        // Ties the reported serial to the device id, so each simulated printer shows a distinct
        // serial.
        SatoInfo.GeneralInfo.Serial = deviceId;
        this.deviceId = deviceId;
    }

    public static SatoDevice AddDevice()
    {
        return new SatoDevice(Guid.NewGuid().ToString());
    }

    public void InitDevice(string deviceType, string ipAddress, Boolean wifi, string fqdn)
    {
        SatoInfo.GeneralInfo.Model = deviceType;
        SatoInfo.GeneralInfo.Fqdn = fqdn;
        SatoInfo.Network.Ipaddress = ipAddress;
        // A wifi value of true writes "WIFI" and false writes "LAN".
        SatoInfo.Status.Interface.ActiveNetwork.CurrentInterface = wifi ? "WIFI" : "LAN";
    }

    public void UpdateFirmwareVersion()
    {
        // Parsing uses the current culture, and a dotted version like "1.11.3" fails, which logs
        // and leaves the version unchanged.
        if (!float.TryParse(this.firmwareVersion, out var value))
        {
            Logger.Error("Could not parse firmware version");
            return;
        }
        // Adds one to the parsed number, so "2.5" becomes "3.5" and "4" becomes "5".
        this.firmwareVersion = (value + 1d).ToString();
    }

    public SatoSettings UpdateSettings(SatoSettingsDTO newSettings)
    {
        // Copies each DTO property onto the property of the same name in SettingsDetails.
        foreach (PropertyInfo p in typeof(SatoSettingsDTO).GetProperties())
        {
            try
            {
                var x = p.GetValue(newSettings);
                // Null values are skipped, so a partial DTO overwrites only the fields it carries.
                if (x != null)
                {
                    // If no property has that name, GetProperty returns null and the call throws.
                    // A type mismatch also throws. Both are caught below, so the remaining
                    // properties still get copied.
                    this.SatoSetting.SettingsDetails.GetType().GetProperty(p.Name)
                        .SetValue(this.SatoSetting.SettingsDetails, x, null);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to update setttings");
            }
        }
        // Returns the same instance it just mutated.
        return SatoSetting;
    }
    public override void SendDeviceErrorConditionAlert()
    {
        // Works as a toggle: at level 0 it restores 100 and logs "Clear"; at any other level, such
        // as 37.5, it drops to 0 and logs an empty status.
        var sendClearError = SatoInfo.Status.BatteryStatus.BatteryLevel == 0;
        SatoInfo.Status.BatteryStatus.BatteryLevel = SatoInfo.Status.BatteryStatus.BatteryLevel == 0 ? 100 : 0;
        var errorStatus = sendClearError ? "Clear" : "";
        Logger.Information(
            "Sending Battery Low Error {ClearStatus} alerts on device : {DeviceId}", errorStatus, deviceId);
    }

}
