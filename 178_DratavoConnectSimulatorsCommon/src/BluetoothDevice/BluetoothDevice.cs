/*
 * Models a simulated Bluetooth printer as a tree of settings objects that serializes to JSON
 * through each member's property name. CreateDevice builds a populated device with every section
 * at its defaults, while the public JsonConstructor leaves all sections null until a deserializer
 * fills them. InitDevice relies on Initialized as its guard. MergeJsonNode applies partial JSON
 * updates onto a settings tree. UpdateFirmwareVersion and SendDeviceErrorConditionAlert change
 * state shared with the Simulator base class through its firmwareVersion and deviceId fields.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

using Serilog;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice;

public class BluetoothDevice : Simulator
{
    private static readonly ILogger Logger = Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType!);

    public const string NAME = "BluetoothSimulator";
    public const string MODEL = "TELRIVIA@@PW208NX@@8";

    [JsonPropertyName("guidId")] public string GuidId { get; set; } = "ec2d9ede-5fa0-4286-9ee4-f93f815c3c15";

    [JsonPropertyName("printerModel")] public string PrinterModel { get; set; } = "TELRIVIA@@PW208NX@@8";

    [JsonPropertyName("model")] public string Model { get; set; } = "TELRIVIA@@PW208NX@@8";

    [JsonPropertyName("name")] public string Name { get; set; } = "TELRIVIA Bluetooth Simulator";

    [JsonPropertyName("serialnumber")] public string SerialNumber { get; set; } = "ec2d9ede-5fa0-4286-9ee4-f93f815c3c16";

    [JsonPropertyName("lastConfigurationDateTime")] public DateTimeOffset? LastConfigurationDateTime { get; set; } = DateTime.Now;

    [JsonConstructor]
    public BluetoothDevice() { }

    /// <summary>
    /// With nullState true, only the base class is set up and every section stays null, so
    /// Initialized returns false; otherwise each section, including the nested Interface and
    /// Printing parts, starts from its defaults.
    /// </summary>
    private BluetoothDevice(string deviceId, bool nullState) :base(deviceId, NAME)
    {
        if (nullState)
        {
            return;
        }

        Battery = new Battery();
        Cloud = new Cloud();
        Counters = new Counters();
        Information = new Information();
        Interface = new Interface
        {
            Bluetooth = new Bluetooth(),
            Lan = new Lan(),
            Network = new Network
            {
                Wifi = new Wifi(),
                Security = new Security(),
                Services = new Services()
            }
        };
        Warnings = new Warnings();
        Options = new Options();
        Printing = new Printing
        {
            Advanced = new AdvancedPrinting(),
            Image = new PrintingImage()
        };
        Applications = new Applications();

        // The same id becomes both GuidId and the base deviceId, while SerialNumber gets an
        // unrelated new GUID.
        GuidId = deviceId;
        this.deviceId = deviceId;
        Information.Firmware = firmwareVersion;
        SerialNumber = Guid.NewGuid().ToString();
    }

    public static BluetoothDevice CreateDevice()
    {
        var newDevice = new BluetoothDevice(Guid.NewGuid().ToString(), false);
        return newDevice; 
    }

    [JsonPropertyName("cloud")] public Cloud Cloud { get; set; }

    [JsonPropertyName("counters")] public Counters Counters { get; set; }

    [JsonPropertyName("warnings")] public Warnings Warnings { get; set; }

    [JsonPropertyName("options")] public Options Options { get; set; }

    [JsonPropertyName("information")] public Information Information { get; set; }

    [JsonPropertyName("battery")] public Battery Battery { get; set; }

    [JsonPropertyName("printing")] public Printing Printing { get; set; }

    [JsonPropertyName("applications")] public Applications Applications { get; set; }

    [JsonPropertyName("interface")] public Interface Interface { get; set; }

    [JsonPropertyName("AvailabilityGroup")]
    public string AvailabilityGroup { get; set; }

    [JsonPropertyName("AvailabilityTime")]
    public DateTime AvailabilityTime { get; set; }

    public void UpdateFirmwareVersion()
    {
        if (!float.TryParse(firmwareVersion, out var newFWVersion))
        {
            Logger.Error("Could not parse firmware version");
            return;
        }

        // Adds one to the whole version, so "1.5" becomes "2.5". The base field is updated before
        // the null check below, so repeated calls keep advancing it even when Information is
        // missing.
        firmwareVersion = (newFWVersion + 1d).ToString();
        if (Information == null)
        {
            Logger.Warning("Device state general info is null for device {DeviceId}", deviceId);
            return;
        }
        Information.Firmware = firmwareVersion;
    }

    // Returns false when the Minimal number of commands that need to be initialized is missing
    public bool Initialized()
    {
        // Only top-level sections are checked; nested parts such as Interface.Network, its Wifi
        // and Interface.Lan are not, yet InitDevice also reads them.
        return Cloud != null 
               && Counters != null 
               && Information != null 
               && Interface != null 
               && Applications != null 
               && Battery != null 
               && Options != null 
               && Printing != null 
               && Warnings != null;
    }

    public void InitDevice(string deviceType, string ipAddress, bool wifi, string fqdn) 
    {
        if (Initialized())
        {
            Model = deviceType;
            Interface.Network.Wifi.Lan4IpAddress = ipAddress;
            Interface.Lan.Lan4IpAddress = ipAddress;
        }
        else
        {
            Logger.Error("Unable to add device of type \"{DeviceType}\". Basic information missing ({B}).", deviceType, SerialNumber == null);
        }
    }

    public JsonNode MergeJsonNode(JsonNode originalSetting, JsonNode newSetting)
    {

        // If either side is null, nothing is merged and originalSetting is returned as it came in,
        // possibly null.
        if (originalSetting == null || newSetting == null)
        {
            return originalSetting;
        }

        // Only newSetting's own keys are visited, so keys found only in originalSetting survive.
        // Example: merging {"a":{"b":5},"d":[1]} into {"a":{"b":1,"c":2}} gives
        // {"a":{"b":5,"c":2},"d":[1]}; the tree is changed in place and also returned.
        var newSettingPropertyObjects = newSetting.AsObject();
        foreach(var prop in newSettingPropertyObjects)
        {
            var propertyKey = prop.Key;
            var propertyValue = prop.Value;

            var propertyValueType = propertyValue?.GetType();

            // Only nested objects are merged key by key; arrays and plain values take the branch
            // below and replace the old value whole.
            if(propertyValueType == typeof(JsonObject)) // JsonArray, JsonObject, JsonValue
            {
                // When the key is absent, a copy of the nested object is added.
                originalSetting[propertyKey] = originalSetting[propertyKey] == null
                    ? propertyValue.DeepClone()
                    : this.MergeJsonNode(originalSetting[propertyKey], propertyValue);
            }
            else if (propertyValue != null)
            {
                // Cloning is needed because a JsonNode can have only one parent. A null value in
                // newSetting is skipped, so it can never clear a key.
                originalSetting[propertyKey] = propertyValue.DeepClone();
            }
        }

        return originalSetting;
    }

    public override void SendDeviceErrorConditionAlert()
    {
        // Need to clear the battery level when enough time has passed for the alert to take affect
        var clearBatteryLevel = Battery.Level == 0;
        // Toggles between empty and full: a level of 0 becomes 100 and is logged as "Clear", while
        // any other level, such as 35, drops to 0 and raises the low-battery alert.
        Battery.Level = Battery.Level == 0 ? 100 : 0;
        var clearStatus = clearBatteryLevel ? "Clear" : "";
        Logger.Information("Sending Battery Low Error {ClearStatus} alerts on device : {DeviceId}", clearStatus, deviceId);
    }
}
