/*
 * A set of boolean notice flags the device reports, written under the camel-case keys in the
 * attributes. Every flag starts false except NfcEnabled, which starts true; WaitLblTaken is the
 * only nullable one.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class Notice
	{
		[JsonPropertyName("stdCode")]
		public bool StdCode { get; set; }
		[JsonPropertyName("rfidEnabled")]
		public bool RfidEnabled { get; set; }
		[JsonPropertyName("cloudOK")]
		public bool CloudOK { get; set; }
		[JsonPropertyName("pendingPkg")]
		public bool PendingPkg { get; set; }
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
		[JsonPropertyName("cpChipError")]
		public bool CpChipError { get; set; }
		[JsonPropertyName("nfcInactive")]
		public bool NfcInactive { get; set; }
		[JsonPropertyName("generic")]
		public bool Generic { get; set; }
		[JsonPropertyName("sosActive")]
		public bool SosActive { get; set; }
		/// <summary>
		/// The key is all upper case, unlike its neighbours, and must be sent that way to match.
		/// </summary>
		[JsonPropertyName("VPN")]
		public bool VPN { get; set; }
		[JsonPropertyName("waitExtIo")]
		public bool WaitExtIo { get; set; }
		[JsonPropertyName("sosNotification")]
		public bool SosNotification { get; set; }
		[JsonPropertyName("usbf")]
		public bool Usbf { get; set; }
		[JsonPropertyName("usbConnected")]
		public bool UsbConnected { get; set; }
		/// <summary>
		/// Nullable, so a JSON null reads in as null and writes back out as null, while an omitted
		/// key keeps the false default.
		/// </summary>
		[JsonPropertyName("waitLblTaken")]
		public bool? WaitLblTaken { get; set; } = false;
		/// <summary>
		/// Starts true, as DeviceOptions.Nfc does; the two are separate properties, and changing
		/// one leaves the other as is.
		/// </summary>
		[JsonPropertyName("nfcEnabled")]
		public bool NfcEnabled { get; set; } = true;
	}
}
