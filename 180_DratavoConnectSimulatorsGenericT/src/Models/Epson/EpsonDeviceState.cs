/*
 * Simulated printer state in three groups: settings, general identity and status. Each group is
 * created with fixed defaults, so a new state is complete without any input. JSON names match the
 * property names.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Epson
{
    /// <summary>
    /// Each group is created on construction. EpsonDeviceFactory's nested initializer writes into
    /// the existing General, so without = new() it would throw a NullReferenceException.
    /// </summary>
    public class EpsonDeviceState
    {
        [JsonPropertyName("PrinterSettings")]
        public PrinterSettings PrinterSettings { get; set; } = new();

        [JsonPropertyName("General")]
        public General General { get; set; } = new();

        [JsonPropertyName("DeviceStatus")]
        public DeviceStatus DeviceStatus { get; set; } = new();
    }

    /// <summary>
    /// When deserializing, properties absent from the JSON keep these initializer values.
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
        /// Every instance starts with the same "1" for PrinterID, PrinterModel, UIBModel,
        /// SerialNumber and MACAddressWired; EpsonDeviceFactory replaces only SerialNumber.
        /// </summary>
        [JsonPropertyName("PrinterID")]
        public string PrinterID { get; set; } = "1";

        [JsonPropertyName("FriendlyName")]
        public string FriendlyName { get; set; } = "DRATAVO Epson Simulator";

        [JsonPropertyName("PrinterModel")]
        public string PrinterModel { get; set; } = "1";

        [JsonPropertyName("UIBModel")]
        public string UIBModel { get; set; } = "1";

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
        [JsonPropertyName("NoResponse")]
        public bool NoResponse { get; set; } = false;
    }
}
