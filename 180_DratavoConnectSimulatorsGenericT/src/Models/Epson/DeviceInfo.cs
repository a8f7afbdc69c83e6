/*
 * Epson-style device description with two factory methods: one builds it from a PIC agent state,
 * the other from a printer state. Both set fixed model and name strings, and both fill IPAddress
 * with the host name obtained by resolving LocalHost.
 */
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using System.Net;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Epson
{
    public class DeviceInfo
    {
        [JsonPropertyName("PICAgentID")]
        public string? PICAgentID { get; set; }

        [JsonPropertyName("ExtendedModelID")]
        public string? ExtendedModelID { get; set; }

        [JsonPropertyName("DeviceID")]
        public string? DeviceID { get; set; }

        [JsonPropertyName("SerialNumber")]
        public string SerialNumber { get; set; }

        [JsonPropertyName("FriendlyName")]
        public string FriendlyName { get; set; }

        [JsonPropertyName("DeviceModel")]
        public string DeviceModel { get; set; }

        [JsonPropertyName("UIBModel")]
        public string UIBModel { get; set; }

        [JsonPropertyName("MACAddress")]
        public string? MACAddress { get; set; }

        [JsonPropertyName("IPAddress")]
        public string IPAddress { get; set; }

        /// <summary>
        /// DeviceID and SerialNumber both take the agent id; PICAgentID and MACAddress stay null.
        /// </summary>
        public static DeviceInfo Create(EpsonPicState pic)
        {
            return new DeviceInfo
            {
                DeviceID = pic.PICAgentID,
                SerialNumber = pic.PICAgentID,
                ExtendedModelID = EpsonStringConstants.PicDeviceType,
                IPAddress = Dns.GetHostEntry("LocalHost").HostName,
                DeviceModel = EpsonStringConstants.PicModel,
                UIBModel = "DRATAVO",
                FriendlyName = "DRATAVO PIC Agent Simulator"
            };
        }

        /// <summary>
        /// ExtendedModelID takes the PrinterModel constant while DeviceModel is fixed text.
        /// DeviceID comes from General.PrinterID, which defaults to "1", and PICAgentID and
        /// MACAddress stay null.
        /// </summary>
        public static DeviceInfo Create(EpsonDeviceState device)
        {
            return new DeviceInfo
            {
                DeviceID = device.General.PrinterID,
                SerialNumber = device.General.SerialNumber,
                ExtendedModelID = EpsonStringConstants.PrinterModel,
                IPAddress = Dns.GetHostEntry("LocalHost").HostName,
                DeviceModel = "TM-T88VI_UB-E04",
                UIBModel = "DRATAVO",
                FriendlyName = "DRATAVO Epson Printer Simulator"
            };
        }
    }
}
