/*
 * Simulated Epson printer state made of three sections with fixed PascalCase wire names. Each
 * section is created eagerly, so a new state has no null section. The defaults are 10 for numeric
 * print settings, true for the switches, "1" for most General identity strings, and NoResponse
 * false.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Epson
{
    public class EpsonDeviceState
    {
        [JsonPropertyName("PrinterSettings")]
        public PrinterSettings PrinterSettings { get; set; } = new PrinterSettings();

        [JsonPropertyName("General")]
        public General General { get; set; } = new General();

        [JsonPropertyName("DeviceStatus")]
        public DeviceStatus DeviceStatus { get; set; } = new DeviceStatus();
    }

    /// <summary>
    /// Also used as the settings type in PutPayload. Because each property has an initializer, a
    /// deserialized payload that leaves out a field gets the default, for example PrintSpeed 10,
    /// not a missing value.
    /// </summary>
    public class PrinterSettings
    {
        [JsonPropertyName("PrintSpeed")]
        public int PrintSpeed { get; set; } = 10;

        [JsonPropertyName("PrintDensity")]
        public int PrintDensity { get; set; } = 10;

        [JsonPropertyName("PrintDensitySwitch")]
        public bool PrintDensitySwitch { get; set; } = true;

        [JsonPropertyName("MultitonePrintDensity")]
        public int MultitonePrintDensity { get; set; } = 10;

        [JsonPropertyName("AutomaticPaperCut")]
        public bool AutomaticPaperCut { get; set; } = true;

        [JsonPropertyName("AutomaticLineFeed")]
        public bool AutomaticLineFeed { get; set; } = true;

        [JsonPropertyName("ExtraUpperSpaceReduction")]
        public bool ExtraUpperSpaceReduction { get; set; } = true;

        [JsonPropertyName("ExtraLowerSpaceReduction")]
        public bool ExtraLowerSpaceReduction { get; set; } = true;

        [JsonPropertyName("LineSpaceReductionRate")]
        public int LineSpaceReductionRate { get; set; } = 10;

        [JsonPropertyName("LineFeedReductionRate")]
        public int LineFeedReductionRate { get; set; } = 10;

        [JsonPropertyName("BarcodeReductionRate")]
        public int BarcodeReductionRate { get; set; } = 10;
    }

    public class General
    {
        /// <summary>
        /// DeviceInfo.Create(EpsonDeviceState) copies this into DeviceID, so with the default the
        /// device reports id "1".
        /// </summary>
        [JsonPropertyName("PrinterID")]
        public string PrinterID { get; set; } = "1";

        [JsonPropertyName("FriendlyName")]
        public string FriendlyName { get; set; } = "DRATAVO Epson Simulator";

        [JsonPropertyName("PrinterModel")]
        public string PrinterModel { get; set; } = "1";

        [JsonPropertyName("UIBModel")]
        public string UIBModel { get; set; } = "1";

        /// <summary>
        /// The default "1" applies only to states built directly; EpsonDeviceFactory replaces it
        /// with a GUID string.
        /// </summary>
        [JsonPropertyName("SerialNumber")]
        public string SerialNumber { get; set; } = "1";

        [JsonPropertyName("FirmwareVersion")]
        public string FirmwareVersion { get; set; } = "v1";

        [JsonPropertyName("MACAddressWired")]
        public string MACAddressWired { get; set; } = "1";

        [JsonPropertyName("LocationName")]
        public string LocationName { get; set; } = "DRATAVO";

        [JsonPropertyName("AdministratorName")]
        public string AdministratorName { get; set; } = "DRATAVO";

        [JsonPropertyName("ActiveConnection")]
        public string ActiveConnection { get; set; } = "wifi";
    }

    public class DeviceStatus
    {
        /// <summary>
        /// Defaults to false, so a fresh state starts with the flag cleared.
        /// </summary>
        [JsonPropertyName("NoResponse")]
        public bool NoResponse { get; set; } = false;
    }
}
