/*
 * Flag set of printer notices, one boolean per condition. Apart from NfcEnabled, which starts
 * true, and WaitLblTaken, which is nullable, every flag defaults to false. The class puts no rules
 * between flags, so any mix of them serializes as given.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato
{
    public class Notice
    {
        [JsonPropertyName("stdCode")]
        public bool StdCode { get; set; }

        [JsonPropertyName("rfidEnabled")]
        public bool RfidEnabled { get; set; }

        /// <summary>
        /// CloudOK, CloudNC and CloudNG are independent booleans, so all three can be true at once.
        /// </summary>
        [JsonPropertyName("cloudOK")]
        public bool CloudOK { get; set; }

        [JsonPropertyName("pendingPkg")]
        public bool PendingPkg { get; set; }

        /// <summary>
        /// Nullable but set to false at start. A JSON null leaves it null, while a missing key
        /// keeps the false default.
        /// </summary>
        [JsonPropertyName("waitLblTaken")]
        public bool? WaitLblTaken { get; set; } = false;

        [JsonPropertyName("barcodeScannerGrabbed")]
        public bool BarcodeScannerGrabbed { get; set; }

        [JsonPropertyName("cloudNC")]
        public bool CloudNC { get; set; }

        [JsonPropertyName("barcodeReader")]
        public bool BarcodeReader { get; set; }

        [JsonPropertyName("cpChipWarning")]
        public bool CpChipWarning { get; set; }

        [JsonPropertyName("cloudNG")]
        public bool CloudNG { get; set; }

        /// <summary>
        /// CpChipError and CpChipWarning are separate flags, and neither sets the other.
        /// </summary>
        [JsonPropertyName("cpChipError")]
        public bool CpChipError { get; set; }

        [JsonPropertyName("nfcInactive")]
        public bool NfcInactive { get; set; }

        [JsonPropertyName("generic")]
        public bool Generic { get; set; }

        [JsonPropertyName("sosActive")]
        public bool SosActive { get; set; }

        [JsonPropertyName("VPN")]
        public bool VPN { get; set; }

        /// <summary>
        /// The only plain flag that defaults to true, matching the DeviceOptions.Nfc default.
        /// </summary>
        [JsonPropertyName("nfcEnabled")]
        public bool NfcEnabled { get; set; } = true;

        [JsonPropertyName("waitExtIo")]
        public bool WaitExtIo { get; set; }

        [JsonPropertyName("sosNotification")]
        public bool SosNotification { get; set; }

        [JsonPropertyName("usbf")]
        public bool Usbf { get; set; }

        /// <summary>
        /// UsbConnected and Usbf are set independently of the Usb settings in Interface.
        /// </summary>
        [JsonPropertyName("usbConnected")]
        public bool UsbConnected { get; set; }
    }
}
